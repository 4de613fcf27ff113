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

        public bool HasAccess(int accessId)
        {
            if (accessId <= 1)
            {
                return true;
            }
            object count = Db.Scalar("SELECT COUNT(*) FROM ACCESSGRANT WHERE USERKEY = @p0 AND ACCESSID = @p1", UserKey, accessId);
            return Converter.CastToInt(count) > 0;
        }

        public bool HasAccess(List<string> accessPath)
        {
            if (accessPath == null || accessPath.Count == 0)
            {
                return true;
            }
            int id = FindAccessId(string.Join("\\", accessPath));
            return id <= 1 || HasAccess(id);
        }

        public bool HasLicense(string license)
        {
            return false;
        }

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

    [Serializable]
    public class UserPreferences
    {
        private readonly int userKey;

        public UserPreferences(int userKey)
        {
            this.userKey = userKey;
        }

        public object Get(params string[] keys)
        {
            string key = keys == null ? "" : string.Join(".", keys);
            object value = Db.Scalar("SELECT PREFVALUE FROM PREFERENCE WHERE USERKEY = @p0 AND PREFKEY = @p1 ORDER BY PREFERENCEKEY DESC LIMIT 1", userKey, key);
            return value == null || value is DBNull ? null : value;
        }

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
