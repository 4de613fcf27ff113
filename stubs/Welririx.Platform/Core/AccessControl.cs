// Stand-in for the Welririx platform: sign-in user, access rights and user preferences (tables USERS, ACCESSITEM, ACCESSGRANT, PREFERENCE). Not the real product.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        string UserName { get; }

        bool HasAccess(int accessId);

        bool HasAccess(List<string> accessPath);

        bool HasLicense(string license);

        int GetAccessId(string path, ref Result result);

        UserPreferences Preferences { get; }
    }

    /// <summary>A user of USERS; rights are the ACCESSGRANT rows of the user.</summary>
    [Serializable]
    public class AccessUser : IAccessUser
    {
        private readonly UserPreferences preferences;

        protected AccessUser(int userKey, string userName)
        {
            UserKey = userKey;
            UserName = userName;
            preferences = new UserPreferences(userKey);
        }

        public int UserKey { get; private set; }

        public string UserName { get; private set; }

        public UserPreferences Preferences
        {
            get { return preferences; }
        }

        /// <summary>The user of that name (case-insensitive), or null when unknown.</summary>
        public static AccessUser Load(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }
            DataTable rows = Db.Query("SELECT USERKEY, USERNAME FROM USERS WHERE USERNAME = @p0 COLLATE NOCASE AND USERKEY > 1", userName.Trim());
            if (rows.Rows.Count == 0)
            {
                return null;
            }
            return new AccessUser(Converter.CastToInt(rows.Rows[0]["USERKEY"]), Converter.CastToString(rows.Rows[0]["USERNAME"]));
        }

        /// <summary>An id &lt;= 1 needs no right; otherwise the right must be granted.</summary>
        public bool HasAccess(int accessId)
        {
            if (accessId <= 1)
            {
                return true;
            }
            object count = Db.Scalar("SELECT COUNT(*) FROM ACCESSGRANT WHERE USERKEY = @p0 AND ACCESSID = @p1", UserKey, accessId);
            return Converter.CastToInt(count) > 0;
        }

        /// <summary>The parts are joined with "\"; a path that is not registered is unrestricted.</summary>
        public bool HasAccess(List<string> accessPath)
        {
            if (accessPath == null || accessPath.Count == 0)
            {
                return true;
            }
            int id = FindAccessId(string.Join("\\", accessPath));
            return id <= 1 || HasAccess(id);
        }

        /// <summary>The licence stand-in refuses every licence.</summary>
        public bool HasLicense(string license)
        {
            return false;
        }

        /// <summary>The registered id of the path, else NullDefault.IntDefault (no right needed).</summary>
        public int GetAccessId(string path, ref Result result)
        {
            try
            {
                int id = FindAccessId(path);
                return id > 1 ? id : Welririx.Core.Business.NullDefault.IntDefault;
            }
            catch (System.Exception ex)
            {
                result += new Result("AccessUser.GetAccessId", -1, ResultSeverity.Error, ex);
                return Welririx.Core.Business.NullDefault.IntDefault;
            }
        }

        private static int FindAccessId(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return 0;
            }
            object id = Db.Scalar("SELECT ACCESSID FROM ACCESSITEM WHERE PATH = @p0 COLLATE NOCASE AND ACCESSID > 1", path.Trim());
            return Converter.CastToInt(id);
        }

        public override string ToString()
        {
            return UserName;
        }
    }

    /// <summary>Per-user preferences in PREFERENCE (PREFKEY = the keys joined with ".").</summary>
    [Serializable]
    public class UserPreferences
    {
        private readonly int userKey;

        public UserPreferences(int userKey)
        {
            this.userKey = userKey;
        }

        /// <summary>The stored text of the preference, or null when it was never set.</summary>
        public object Get(params string[] keys)
        {
            string key = keys == null ? "" : string.Join(".", keys);
            object value = Db.Scalar("SELECT PREFVALUE FROM PREFERENCE WHERE USERKEY = @p0 AND PREFKEY = @p1 ORDER BY PREFERENCEKEY DESC LIMIT 1", userKey, key);
            return value == null || value is DBNull ? null : value;
        }

        /// <summary>Stores the value as text; null removes the preference.</summary>
        public void Set(string key, object value)
        {
            using (var connection = Db.Open())
            using (var transaction = connection.BeginTransaction())
            {
                Db.Execute(connection, transaction, "DELETE FROM PREFERENCE WHERE USERKEY = @p0 AND PREFKEY = @p1", userKey, key ?? "");
                if (value != null && !(value is DBNull))
                {
                    Db.Execute(connection, transaction, "INSERT INTO PREFERENCE (USERKEY, PREFKEY, PREFVALUE) VALUES (@p0, @p1, @p2)",
                        userKey, key ?? "", Converter.CastToString(value));
                }
                transaction.Commit();
            }
        }
    }
}
