// Stand-in for the Welririx platform: the business component base over SQLite (Welririx.Core.Business). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Mono.Data.Sqlite;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Business
{
    public abstract class Component : IComponent, IStateManager
    {
        private const string Source = "Welririx.Core.Business";
        private Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, object> _saved = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> _setSinceClear = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool _dirty;
        private bool _loaded;
        private bool _persisted;
        private SqliteTransaction _pending;

        protected Component()
        {
        }

        protected abstract ComponentMap Map { get; }

        public ComponentMap ComponentMap
        {
            get { return Map; }
        }

        public IAccessUser CurrentUser { get; set; }
        public bool CollectionAutoPage { get; set; }
        public int CollectionMaxRecords { get; set; }

        public bool IsLoaded
        {
            get { return _loaded; }
        }

        public bool IsNew
        {
            get { return !_persisted; }
        }

        public int PrimaryKey
        {
            get { return Get<int>(Map.Key.Property); }
            set { Set(Map.Key.Property, value); }
        }

        public ColumnInfoList KeyColumns
        {
            get { return Map.Columns(p => p.IsKey); }
        }

        public ColumnInfoList IDColumns
        {
            get { return Map.Columns(p => p.IsId); }
        }

        #region values

        protected T Get<T>(string property)
        {
            return (T)ValueConverter.To(GetValue(property), typeof(T));
        }

        protected void Set(string property, object value)
        {
            PropertyMap p = Map.Find(property);
            string name = p != null ? p.Property : property;
            object v = p != null ? ValueConverter.To(value, p.Type) : value;
            if (!Equals(GetValue(name), v))
            {
                _dirty = true;
            }
            _values[name] = v;
            _setSinceClear.Add(name);
        }

        private object GetValue(string property)
        {
            object v;
            if (_values.TryGetValue(property, out v))
            {
                return v;
            }
            PropertyMap p = Map.Find(property);
            if (p == null)
            {
                return null;
            }
            return p.IsKey ? ValueConverter.To(NullDefault.IntDefault, p.Type) : ValueConverter.DefaultOf(p.Type);
        }

        public virtual object GetProperty(string name)
        {
            string path = StripCommonId(name);
            int dot = path.IndexOf('.');
            if (dot > 0)
            {
                IComponent child = Member(path.Substring(0, dot)) as IComponent;
                return child != null ? child.GetProperty(path.Substring(dot + 1)) : null;
            }
            PropertyMap p = Map.Find(path);
            return p != null ? GetValue(p.Property) : Member(path);
        }

        public virtual void SetProperty(string name, object value)
        {
            string path = StripCommonId(name);
            int dot = path.IndexOf('.');
            if (dot > 0)
            {
                IComponent child = Member(path.Substring(0, dot)) as IComponent;
                if (child != null)
                {
                    child.SetProperty(path.Substring(dot + 1), value);
                }
                return;
            }
            if (Map.Find(path) != null)
            {
                Set(path, value);
                return;
            }
            PropertyInfo pi = Reflected(GetType(), path);
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(this, ValueConverter.To(value, pi.PropertyType), null);
            }
            else
            {
                Set(path, value);
            }
        }

        private string StripCommonId(string name)
        {
            name = name ?? "";
            string prefix = Map.CommonID + ".";
            return name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && Map.Find(Map.CommonID) == null ? name.Substring(prefix.Length) : name;
        }

        private object Member(string name)
        {
            PropertyInfo pi = Reflected(GetType(), name);
            if (pi != null && pi.CanRead)
            {
                return pi.GetValue(this, null);
            }
            PropertyMap p = Map.Find(name);
            object v;
            return p != null ? GetValue(p.Property) : (_values.TryGetValue(name, out v) ? v : null);
        }

        internal static PropertyInfo Reflected(Type t, string name)
        {
            try
            {
                PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return pi != null && pi.GetIndexParameters().Length == 0 ? pi : null;
            }
            catch (AmbiguousMatchException)
            {
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (string.Equals(pi.Name, name, StringComparison.OrdinalIgnoreCase) && pi.GetIndexParameters().Length == 0)
                    {
                        return pi;
                    }
                }
                return null;
            }
        }

        protected virtual void SyncReferences()
        {
        }

        protected virtual void OnLoaded(DataRow row)
        {
        }

        internal void Fill(DataRow row)
        {
            _values.Clear();
            foreach (PropertyMap p in Map.Properties)
            {
                if (row.Table.Columns.Contains(p.Column))
                {
                    _values[p.Property] = ValueConverter.To(row[p.Column], p.Type);
                }
            }
            _loaded = true;
            _persisted = true;
            MarkSaved();
            OnLoaded(row);
        }

        private void MarkSaved()
        {
            _dirty = false;
            _saved = new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region state

        public bool IsDirty()
        {
            SyncReferences();
            if (_dirty)
            {
                return true;
            }
            foreach (IStateManager child in ChildCollections())
            {
                if (child.IsDirty())
                {
                    return true;
                }
            }
            return false;
        }

        public void SetDirty()
        {
            _dirty = true;
        }

        public void SetClean()
        {
            _dirty = false;
            foreach (object child in ChildCollections())
            {
                MethodInfo m = child.GetType().GetMethod("SetClean", Type.EmptyTypes);
                if (m != null)
                {
                    m.Invoke(child, null);
                }
            }
        }

        private IEnumerable<IStateManager> ChildCollections()
        {
            List<IStateManager> list = new List<IStateManager>();
            foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.CanRead && pi.GetIndexParameters().Length == 0 && pi.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(pi.PropertyType))
                {
                    IStateManager child = null;
                    try
                    {
                        child = pi.GetValue(this, null) as IStateManager;
                    }
                    catch (TargetInvocationException)
                    {
                    }
                    if (child != null && child is IComponentCollection)
                    {
                        list.Add(child);
                    }
                }
            }
            return list;
        }

        #endregion

        #region load

        public virtual Result Load()
        {
            SyncReferences();
            List<string> conds = new List<string>();
            List<object> args = new List<object>();
            foreach (string name in _setSinceClear)
            {
                PropertyMap p = Map.Find(name);
                if (p == null)
                {
                    continue;
                }
                object v = SqlBuilder.DbValue(GetValue(p.Property));
                if (v == DBNull.Value)
                {
                    conds.Add(p.Column + " IS NULL");
                }
                else
                {
                    conds.Add(p.Column + " = @p" + args.Count);
                    args.Add(v);
                }
            }
            if (conds.Count == 0)
            {
                return Result.NoDataFound;
            }
            return LoadFirst(string.Join(" AND ", conds), null, args);
        }

        public virtual Result LoadByKey()
        {
            return LoadWhere(Map.Key.Column + " = @p0", PrimaryKey);
        }

        public Result LoadWhere(string sqlWhere, params object[] args)
        {
            return LoadFirst(sqlWhere, null, SqlBuilder.DbArgs(args));
        }

        public Result Load(DBOperativeCollection where)
        {
            return Load(null, where, null);
        }

        public Result Load(object parent, DBOperativeCollection where, DBOperativeCollection orderBy)
        {
            try
            {
                List<object> args = new List<object>();
                string order;
                string cond = SqlBuilder.Clauses(Map, where, orderBy, args, out order);
                return LoadFirst(cond, order, args);
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        public Result Load<T>(Func<T, bool> predicate)
        {
            try
            {
                DataTable rows = Db.Query(SqlBuilder.Select(Map, null, Map.Key.Column, 0));
                foreach (DataRow row in rows.Rows)
                {
                    Fill(row);
                    if (predicate((T)(object)this))
                    {
                        return Result.Success;
                    }
                }
                Clear();
                return Result.NoDataFound;
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        private Result LoadFirst(string where, string orderBy, List<object> args)
        {
            try
            {
                string sql = SqlBuilder.Select(Map, where, string.IsNullOrEmpty(orderBy) ? Map.Key.Column : orderBy, 1);
                DataTable rows = Db.Query(sql, args.ToArray());
                if (rows.Rows.Count == 0)
                {
                    return Result.NoDataFound;
                }
                Fill(rows.Rows[0]);
                return Result.Success;
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        public DataTablePager Search(DBOperativeCollection where)
        {
            List<object> args = new List<object>();
            string cond = SqlBuilder.Where(Map, where, args);
            string order = SqlBuilder.OrderBy(Map, where);
            DataTable rows = Db.Query(SqlBuilder.Select(Map, cond, order.Length > 0 ? order : Map.Key.Column, CollectionMaxRecords), args.ToArray());
            DataTablePager result = new DataTablePager(Map.CommonID);
            result.Merge(rows);
            foreach (DataColumn col in result.Columns)
            {
                PropertyMap p = Map.FindColumn(col.ColumnName);
                if (p != null)
                {
                    col.Caption = Map.CommonID + "." + p.Property;
                }
            }
            result.AcceptChanges();
            return result;
        }

        #endregion

        #region save

        public virtual Result Add()
        {
            return InTransaction(Add);
        }

        public virtual Result Update()
        {
            return InTransaction(Update);
        }

        public virtual Result Delete()
        {
            return InTransaction(Delete);
        }

        public virtual Result Add(SqliteConnection c, SqliteTransaction t)
        {
            SyncReferences();
            List<string> cols = new List<string>();
            List<string> ps = new List<string>();
            List<object> args = new List<object>();
            foreach (PropertyMap p in Writable())
            {
                cols.Add(p.Column);
                ps.Add("@p" + args.Count);
                args.Add(SqlBuilder.DbValue(GetValue(p.Property)));
            }
            string sql = cols.Count == 0 ? "INSERT INTO " + Map.Table + " DEFAULT VALUES"
                : "INSERT INTO " + Map.Table + " (" + string.Join(", ", cols) + ") VALUES (" + string.Join(", ", ps) + ")";
            Db.Execute(c, t, sql, args.ToArray());
            _values[Map.Key.Property] = ValueConverter.To(Db.LastId(c), Map.Key.Type);
            _persisted = true;
            _loaded = true;
            MarkSaved();
            return Result.Success;
        }

        public virtual Result Update(SqliteConnection c, SqliteTransaction t)
        {
            SyncReferences();
            if (!_persisted || PrimaryKey <= 1)
            {
                return Add(c, t);
            }
            List<string> sets = new List<string>();
            List<object> args = new List<object>();
            foreach (PropertyMap p in Writable())
            {
                sets.Add(p.Column + " = @p" + args.Count);
                args.Add(SqlBuilder.DbValue(GetValue(p.Property)));
            }
            if (sets.Count == 0)
            {
                return Result.Success;
            }
            args.Add(PrimaryKey);
            int n = Db.Execute(c, t, "UPDATE " + Map.Table + " SET " + string.Join(", ", sets) + " WHERE " + Map.Key.Column + " = @p" + (args.Count - 1), args.ToArray());
            MarkSaved();
            return n > 0 ? Result.Success : Result.NoDataFound;
        }

        public virtual Result Delete(SqliteConnection c, SqliteTransaction t)
        {
            if (!_persisted)
            {
                return Result.Success;
            }
            int n = Db.Execute(c, t, "DELETE FROM " + Map.Table + " WHERE " + Map.Key.Column + " = @p0", PrimaryKey);
            _persisted = false;
            _loaded = false;
            _values.Remove(Map.Key.Property);
            return n > 0 ? Result.Success : Result.NoDataFound;
        }

        private IEnumerable<PropertyMap> Writable()
        {
            return Map.Properties.FindAll(p => !p.IsKey && !p.ReadOnly);
        }

        private Result InTransaction(Func<SqliteConnection, SqliteTransaction, Result> work)
        {
            Dictionary<string, object> before = new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase);
            bool persisted = _persisted;
            bool loaded = _loaded;
            try
            {
                using (SqliteConnection c = Db.Open())
                {
                    _pending = c.BeginTransaction();
                    Result r = work(c, _pending);
                    if (r.IsSuccess)
                    {
                        _pending.Commit();
                    }
                    else
                    {
                        RollBackTransaction();
                    }
                    _pending = null;
                    return r;
                }
            }
            catch (Exception e)
            {
                RollBackTransaction();
                _values = before;
                _persisted = persisted;
                _loaded = loaded;
                _dirty = true;
                return Failed(e);
            }
        }

        public void RollBackTransaction()
        {
            if (_pending != null)
            {
                try
                {
                    _pending.Rollback();
                }
                catch (Exception)
                {
                }
                _pending = null;
                return;
            }
            if (_persisted)
            {
                _values = new Dictionary<string, object>(_saved, StringComparer.OrdinalIgnoreCase);
                _dirty = false;
            }
        }

        internal static Result Failed(Exception e)
        {
            return new Result(Source, -1, ResultSeverity.Error, e);
        }

        #endregion

        public virtual Result Clear()
        {
            _values.Clear();
            _saved.Clear();
            _setSinceClear.Clear();
            _dirty = false;
            _loaded = false;
            _persisted = false;
            return Result.Success;
        }

        protected virtual Component NewInstance()
        {
            return (Component)Activator.CreateInstance(GetType(), true);
        }

        public virtual Result Clone(CloningRule rule, ref IComponent copy, bool flag)
        {
            try
            {
                SyncReferences();
                Component target = copy as Component ?? NewInstance();
                target.CurrentUser = target.CurrentUser ?? CurrentUser;
                target.CopyFrom(this);
                copy = target;
                Result outcome = Result.Success;
                if (rule == null)
                {
                    return outcome;
                }
                foreach (CloningRule childRule in rule.Children)
                {
                    PropertyInfo pi = Reflected(GetType(), childRule.Name);
                    IComponentCollection from = pi == null ? null : pi.GetValue(this, null) as IComponentCollection;
                    if (from == null)
                    {
                        continue;
                    }
                    ICloneTarget to = pi.GetValue(target, null) as ICloneTarget;
                    if (to == null && pi.CanWrite)
                    {
                        to = Activator.CreateInstance(from.GetType(), true) as ICloneTarget;
                        pi.SetValue(target, to, null);
                    }
                    if (to == null)
                    {
                        continue;
                    }
                    to.ClearItems();
                    foreach (object item in from)
                    {
                        Component source = item as Component;
                        if (source != null)
                        {
                            IComponent itemCopy = null;
                            outcome += source.Clone(childRule, ref itemCopy, flag);
                            to.AddItem((Component)itemCopy);
                        }
                    }
                }
                return outcome;
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        private void CopyFrom(Component source)
        {
            _values = new Dictionary<string, object>(source._values, StringComparer.OrdinalIgnoreCase);
            _values.Remove(Map.Key.Property);
            _saved.Clear();
            _setSinceClear.Clear();
            _loaded = false;
            _persisted = false;
            _dirty = true;
        }
    }

    internal interface ICloneTarget
    {
        void ClearItems();
        void AddItem(Component item);
    }
}
