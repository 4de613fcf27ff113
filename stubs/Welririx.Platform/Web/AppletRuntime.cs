// Stand-in for the Welririx platform: making applets by class name, calling their InitView overloads and rules. Not the real product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using Welririx.Core;

namespace Welririx.UI.Web
{
	internal static class AppletRuntime
	{
		private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
		private static readonly Type[] Bases = { typeof(VisualApplet), typeof(ChildVisualApplet), typeof(ContainedVisualApplet), typeof(Welririx.Search.SearchApplet) };

		public static Type FindAppletType(string name)
		{
			Type found = null;
			lock (Types)
			{
				if (string.IsNullOrWhiteSpace(name) || Types.TryGetValue(name, out found))
				{
					return string.IsNullOrWhiteSpace(name) ? null : found;
				}
			}
			List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
			if (HttpContext.Current != null)
			{
				assemblies.AddRange(BuildManager.GetReferencedAssemblies().Cast<Assembly>());
			}
			for (int dot = name.LastIndexOf('.'); dot > 0; dot = name.LastIndexOf('.', dot - 1))
			{
				try
				{
					assemblies.Add(Assembly.Load(name.Substring(0, dot)));
				}
				catch (Exception)
				{
				}
			}
			found = assemblies.Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null && typeof(VisualApplet).IsAssignableFrom(t) && !t.IsAbstract);
			lock (Types)
			{
				Types[name] = found;
			}
			return found;
		}

		public static VisualApplet Instantiate(AppletState state, Controls.Page page)
		{
			Type t = FindAppletType(state.ClassName);
			if (t == null)
			{
				throw new InvalidOperationException("Unknown applet class '" + state.ClassName + "'.");
			}
			VisualApplet applet = (VisualApplet)Activator.CreateInstance(t, true);
			applet.Attach(state, page);
			return applet;
		}

		public static VisualApplet Open(AppletState state, Controls.Page page)
		{
			VisualApplet applet = Instantiate(state, page);
			Result r = applet.RetrieveStateSettings();
			if (r != null && r.HasFailed)
			{
				throw new ResultException(r);
			}
			return applet;
		}

		public static Result Launch(AppletState state, Controls.Page page, object[] args)
		{
			try
			{
				VisualApplet applet = Instantiate(state, page);
				applet.Start();
				Result outcome = CallInitView(applet, args);
				applet.DoSave();
				return outcome;
			}
			catch (Exception ex)
			{
				return Error(ex.InnerException ?? ex);
			}
		}

		public static Result CallInitView(VisualApplet applet, object[] args)
		{
			string problem = ".";
			foreach (MethodInfo m in applet.GetType().GetMethods().Where(m => m.Name == "InitView" && m.GetParameters().Length == args.Length))
			{
				object[] converted;
				try
				{
					converted = m.GetParameters().Select((p, i) => ConvertTo(args[i], p.ParameterType)).ToArray();
				}
				catch (Exception ex)
				{
					problem = ": " + ex.Message;
					continue;
				}
				return Invoke(applet, m, converted);
			}
			return Error("No InitView with " + args.Length + " arguments on " + applet.GetType().FullName + problem);
		}

		public static Result InvokeRule(object target, string rule, object[] args, bool fromRequest)
		{
			if (string.IsNullOrWhiteSpace(rule))
			{
				return Result.Success;
			}
			List<MethodInfo> methods = target.GetType().GetMethods().Where(m => m.Name == rule && !m.IsGenericMethodDefinition
				&& typeof(Result).IsAssignableFrom(m.ReturnType) && !Bases.Contains(m.DeclaringType)).ToList();
			if (methods.Count == 0)
			{
				return Error("Unknown rule '" + rule + "' on " + target.GetType().Name + ".");
			}
			MethodInfo paramsRule = methods.FirstOrDefault(IsParamsRule);
			MethodInfo exact = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length && !IsParamsRule(m));
			if (paramsRule != null && (exact == null || args.Length == 0))
			{
				object[] values = args.Select(a => fromRequest ? RequestValue(a) : a).ToArray();
				return Invoke(target, paramsRule, new object[] { values });
			}
			MethodInfo m2 = exact ?? methods.OrderBy(m => Math.Abs(m.GetParameters().Length - args.Length)).First();
			object[] converted;
			try
			{
				converted = m2.GetParameters().Select((p, i) => ConvertTo(i < args.Length ? args[i] : null, p.ParameterType)).ToArray();
			}
			catch (Exception ex)
			{
				return Error(rule + ": " + ex.Message);
			}
			return Invoke(target, m2, converted);
		}

		private static bool IsParamsRule(MethodInfo m)
		{
			ParameterInfo[] p = m.GetParameters();
			return p.Length == 1 && p[0].ParameterType == typeof(object[]);
		}

		private static Result Invoke(object target, MethodInfo method, object[] args)
		{
			try
			{
				return (Result)method.Invoke(target, args) ?? Result.Success;
			}
			catch (TargetInvocationException ex)
			{
				ResultException re = ex.InnerException as ResultException;
				return re != null && re.Result != null ? re.Result
					: new Result(target.GetType().Name + "." + method.Name, -1, ResultSeverity.Error, ex.InnerException ?? ex);
			}
		}

		private static object RequestValue(object value)
		{
			int i;
			string s = value as string;
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : value;
		}

		public static object ConvertTo(object v, Type t)
		{
			if (t == typeof(object) || v != null && t.IsInstanceOfType(v))
			{
				return v;
			}
			if (v == null)
			{
				return t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : null;
			}
			string s = v as string;
			if (t == typeof(bool) && s != null)
			{
				string b = s.Trim().ToUpperInvariant();
				if (b == "TRUE" || b == "Y" || b == "YES" || b == "1" || b == "ON")
				{
					return true;
				}
				if (b == "FALSE" || b == "N" || b == "NO" || b == "0" || b == "OFF" || b.Length == 0)
				{
					return false;
				}
				throw new FormatException("'" + s + "' is not a boolean.");
			}
			if (t.IsEnum)
			{
				return s != null ? Enum.Parse(t, s, true) : Enum.ToObject(t, v);
			}
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		public static T As<T>(object v)
		{
			if (v is T)
			{
				return (T)v;
			}
			try
			{
				return v == null ? default(T) : (T)ConvertTo(v, typeof(T));
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		public static Result Error(string message)
		{
			return new Result("Welririx.UI.Web", -1, ResultSeverity.Error, message);
		}

		public static Result Error(Exception ex)
		{
			ResultException re = ex as ResultException;
			return re != null && re.Result != null ? re.Result : new Result("Welririx.UI.Web", -1, ResultSeverity.Error, ex.InnerException ?? ex);
		}
	}
}
