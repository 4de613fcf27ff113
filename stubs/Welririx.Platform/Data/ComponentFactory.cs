// Stand-in for the Welririx platform: creates components by class name or table moniker (Welririx.Core.Business). Not the real product.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public static class ComponentFactory
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static IComponent Create(string classNameOrMoniker, IAccessUser user)
        {
            return CreateObject(classNameOrMoniker, user) as IComponent;
        }

        public static T Create<T>(IAccessUser user)
        {
            object o = CreateObject(typeof(T).FullName, user);
            return o is T ? (T)o : default(T);
        }

        private static object CreateObject(string name, IAccessUser user)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type t = FindClass(name);
            if (t == null)
            {
                return TableComponent.FromMoniker(name, user);
            }
            object o = Activator.CreateInstance(t, true);
            PropertyInfo pi = Component.Reflected(t, "CurrentUser");
            if (pi != null && pi.CanWrite && pi.PropertyType.IsAssignableFrom(typeof(IAccessUser)))
            {
                pi.SetValue(o, user, null);
            }
            return o;
        }

        public static Type FindClass(string name)
        {
            lock (Types)
            {
                Type t;
                if (Types.TryGetValue(name, out t))
                {
                    return t;
                }
                t = FindType(name);
                if (t != null && t.IsInterface)
                {
                    t = FindType(InterfaceToClass(t.FullName));
                }
                else if (t == null)
                {
                    string cls = InterfaceToClass(name);
                    t = cls != name ? FindType(cls) : null;
                }
                if (t != null && (t.IsAbstract || t.IsInterface))
                {
                    t = null;
                }
                if (t != null)
                {
                    Types[name] = t;
                }
                return t;
            }
        }

        private static string InterfaceToClass(string name)
        {
            int dot = name.LastIndexOf('.');
            string last = name.Substring(dot + 1);
            return last.Length > 1 && last[0] == 'I' && char.IsUpper(last[1]) ? name.Substring(0, dot + 1) + last.Substring(1) : name;
        }

        private static Type FindType(string name)
        {
            Type t = Search(name);
            if (t != null)
            {
                return t;
            }
            // load the assembly named by a namespace prefix ("Welririx.Core.Reporting.AdhocReport" -> "Welririx.Core.Reporting", ...)
            for (int dot = name.LastIndexOf('.'); dot > 0; dot = name.LastIndexOf('.', dot - 1))
            {
                try
                {
                    t = Assembly.Load(name.Substring(0, dot)).GetType(name, false, true);
                }
                catch (Exception)
                {
                    t = null;
                }
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        private static Type Search(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    Type t = a.GetType(name, false, true);
                    if (t != null)
                    {
                        return t;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
