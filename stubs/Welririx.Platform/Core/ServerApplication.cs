// Stand-in for the Welririx platform: the server application services (components, monikers, strings, log, settings, current user). Not the real product.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.Hosting;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.ConfigurationNew.Derived.Reporting;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.Core.Data;

namespace Welririx.Core
{
    public static class ServerApplication
    {
        public const string UserSessionKey = "Welririx.User";

        public static IAccessUser CurrentUserOverride { get; set; }

        public static ReportsSettings ReportsConfigOverride { get; set; }

        public static IAccessUser CurrentUser
        {
            get
            {
                if (CurrentUserOverride != null)
                {
                    return CurrentUserOverride;
                }
                HttpContext context = HttpContext.Current;
                string name = null;
                if (context != null && context.Session != null)
                {
                    name = context.Session[UserSessionKey] as string;
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = ConfigurationManager.AppSettings["DefaultUser"];
                }
                if (context != null)
                {
                    IAccessUser cached = context.Items["Welririx.AccessUser"] as IAccessUser;
                    if (cached != null && string.Equals(cached.UserName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return cached;
                    }
                }
                IAccessUser user = AccessUser.Load(name);
                if (context != null && user != null)
                {
                    context.Items["Welririx.AccessUser"] = user;
                }
                return user;
            }
        }

        public static IComponent NewComponent(string className, IAccessUser user)
        {
            return Welririx.Core.Business.ComponentFactory.Create(className, user);
        }

        public static IComponent NewComponent(string className, IComponent parent, IAccessUser user)
        {
            return Welririx.Core.Business.ComponentFactory.Create(className, user);
        }

        public static Result GetMoniker(string moniker, ref Moniker mk)
        {
            string family = Moniker.GetFamilyName(moniker);
            if (string.IsNullOrWhiteSpace(moniker) || family.Length == 0)
            {
                return new Result("ServerApplication.GetMoniker", -1, ResultSeverity.Error, "Invalid moniker '" + moniker + "'.");
            }
            try
            {
                DataTable rows = Db.Query(
                    "SELECT T.TABLEKEY, T.NAME, T.COMMONID, T.DBTABLE, F.OWNER, F.NAME AS FAMILYNAME FROM MDTABLE T " +
                    "JOIN PRODUCTFAMILY F ON F.PRODUCTFAMILYKEY = T.PRODUCTFAMILYKEY " +
                    "WHERE T.TABLEKEY > 1 AND F.OWNER = @p0 COLLATE NOCASE AND F.NAME = @p1 COLLATE NOCASE AND T.COMMONID = @p2 COLLATE NOCASE",
                    Moniker.GetOwner(moniker), family, Moniker.GetCommonID(moniker));
                if (rows.Rows.Count == 0)
                {
                    return new Result("ServerApplication.GetMoniker", -1, ResultSeverity.Error, "Unknown table moniker '" + moniker + "'.");
                }
                DataRow row = rows.Rows[0];
                if (mk == null)
                {
                    mk = new Moniker();
                }
                mk.Owner = Converter.CastToString(row["OWNER"]);
                mk.FamilyName = Converter.CastToString(row["FAMILYNAME"]);
                mk.CommonID = Converter.CastToString(row["COMMONID"]);
                mk.MonikerName = mk.Owner + "." + mk.FamilyName + "." + mk.CommonID;
                mk.TableName = Converter.CastToString(row["NAME"]);
                mk.DbTable = Converter.CastToString(row["DBTABLE"]);
                mk.TableKey = Converter.CastToInt(row["TABLEKEY"]);
                return Result.Success;
            }
            catch (System.Exception ex)
            {
                return new Result("ServerApplication.GetMoniker", -1, ResultSeverity.Error, ex);
            }
        }

        public static DateTime GetDateNow()
        {
            return DateTime.Now;
        }

        public static int GetInt(object value)
        {
            return Converter.CastToInt(value);
        }

        public static void LogEntry(string source, Result result)
        {
            if (result == null)
            {
                return;
            }
            string message = result.Message;
            if (result.Exception != null)
            {
                message = (message ?? "") + "\n" + result.Exception;
            }
            Log(source ?? result.Source, result.Severity, result.Code, message);
        }

        public static void LogEntry(string source, ResultSeverity severity, int code, string message)
        {
            Log(source, severity, code, message);
        }

        private static void Log(string source, ResultSeverity severity, long code, string message)
        {
            try
            {
                Db.Execute("INSERT INTO APPLOG (LOGTIME, SOURCE, SEVERITY, CODE, MESSAGE) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    DateTime.Now, source ?? "", severity.ToString(), code, message ?? "");
            }
            catch (System.Exception ex)
            {
                try
                {
                    Console.Error.WriteLine("APPLOG write failed ({0}): {1} {2} {3}: {4}", ex.Message, source, severity, code, message);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public static string MapAppPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("~/", StringComparison.Ordinal))
            {
                return path ?? "";
            }
            if (HostingEnvironment.IsHosted)
            {
                string mapped = HostingEnvironment.MapPath(path);
                if (mapped != null)
                {
                    return mapped;
                }
            }
            string relative = path.Substring(2).Replace('/', System.IO.Path.DirectorySeparatorChar);
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
        }

        public static class Strings
        {
            public static string LoadLocalString(string key, object applet)
            {
                if (applet == null)
                {
                    return key;
                }
                Type type = applet as Type ?? applet.GetType();
                string text = Lookup(type.Assembly, type.Namespace, key);
                return text ?? key;
            }

            public static bool LoadStringFromResourceFile(ref string text, string key, string resourceName)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string found = Lookup(assembly, resourceName, key);
                    if (found != null)
                    {
                        text = found;
                        return true;
                    }
                }
                return false;
            }

            private static string Lookup(Assembly assembly, string baseName, string key)
            {
                if (assembly == null || string.IsNullOrEmpty(baseName) || string.IsNullOrEmpty(key))
                {
                    return null;
                }
                try
                {
                    if (assembly.IsDynamic || Array.IndexOf(assembly.GetManifestResourceNames(), baseName + ".resources") < 0)
                    {
                        return null;
                    }
                    ResourceManager manager = new ResourceManager(baseName, assembly);
                    return manager.GetString(key, CultureInfo.CurrentUICulture);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public static class ConfigContext
        {
            public static object GetConfig(string section)
            {
                object value = ConfigurationManager.GetSection(section);
                ReportingSection reporting = value as ReportingSection;
                if (reporting != null)
                {
                    return new ReportingConfig(reporting);
                }
                return value;
            }
        }

        public static class ReportsConfig
        {
            public static ReportsSettings Config
            {
                get
                {
                    if (ReportsConfigOverride != null)
                    {
                        return ReportsConfigOverride;
                    }
                    ReportsSection section = ConfigurationManager.GetSection("Reports") as ReportsSection;
                    return section == null ? null : new ReportsSettings(section);
                }
            }
        }

        public static class SysConfig
        {
            public static int GridMaxExportRecords
            {
                get
                {
                    int value;
                    string text = ConfigurationManager.AppSettings["GridMaxExportRecords"];
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : 10000;
                }
            }
        }

        public static class EnumerationsConfig
        {
            public static EnumerationUtil GetEnumerationUtil(Type enumType)
            {
                return new EnumerationUtil(enumType);
            }
        }
    }
}
