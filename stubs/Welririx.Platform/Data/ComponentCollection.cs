// Stand-in for the Welririx platform: collections of business components (Welririx.Core.Business). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public class ComponentCollection<T> : IComponentCollection, IEnumerable<T>, IComponent, IStateManager, ICloneTarget where T : Component
    {
        private readonly List<T> _items = new List<T>();
        private string _orderBy;
        private List<KeyValuePair<string, OrderByDirection>> _sort = new List<KeyValuePair<string, OrderByDirection>>();
        private bool _changed;
        private ComponentMap _map;

        public ComponentCollection()
        {
        }

        public IAccessUser CurrentUser { get; set; }
        public bool AutoPage { get; set; }
        public int MaxRecords { get; set; }

        public bool CollectionAutoPage
        {
            get { return AutoPage; }
            set { AutoPage = value; }
        }

        public int CollectionMaxRecords
        {
            get { return MaxRecords; }
            set { MaxRecords = value; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int i]
        {
            get { return _items[i]; }
        }

        IComponent IComponentCollection.this[int i]
        {
            get { return _items[i]; }
        }

        protected ComponentMap ItemMap
        {
            get { return _map ?? (_map = NewItem().ComponentMap); }
        }

        public ColumnInfoList KeyColumns
        {
            get { return ItemMap.Columns(p => p.IsKey); }
        }

        public ColumnInfoList IDColumns
        {
            get { return ItemMap.Columns(p => p.IsId); }
        }

        public virtual T NewItem()
        {
            T item = (T)Activator.CreateInstance(typeof(T), true);
            item.CurrentUser = CurrentUser;
            return item;
        }

        public Result Add(T item)
        {
            if (item.CurrentUser == null)
            {
                item.CurrentUser = CurrentUser;
            }
            _items.Add(item);
            _changed = true;
            return Result.Success;
        }

        public void Remove(IComponent c)
        {
            T item = c as T;
            if (item != null && _items.Remove(item))
            {
                _changed = true;
            }
        }

        public void Clear()
        {
            _changed = _changed || _items.Count > 0;
            _items.Clear();
        }

        #region load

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
                string cond = SqlBuilder.Clauses(ItemMap, where, orderBy, args, out order);
                return Fill(cond, order, args);
            }
            catch (Exception e)
            {
                return Component.Failed(e);
            }
        }

        public Result LoadWhere(string sqlWhere, params object[] args)
        {
            try
            {
                return Fill(sqlWhere, null, SqlBuilder.DbArgs(args));
            }
            catch (Exception e)
            {
                return Component.Failed(e);
            }
        }

        private Result Fill(string where, string orderBy, List<object> args)
        {
            string order = !string.IsNullOrEmpty(orderBy) ? orderBy : (_orderBy ?? ItemMap.Key.Column);
            DataTable rows = Db.Query(SqlBuilder.Select(ItemMap, where, order, MaxRecords), args.ToArray());
            _items.Clear();
            foreach (DataRow row in rows.Rows)
            {
                T item = NewItem();
                item.Fill(row);
                _items.Add(item);
            }
            _changed = false;
            return _items.Count > 0 ? Result.Success : Result.NoDataFound;
        }

        #endregion

        #region order

        public Result SetOrderBy(string property, OrderByDirection dir)
        {
            return SetOrderBy(new object[] { property, dir });
        }

        public Result SetOrderBy(object[] pairs)
        {
            _sort = new List<KeyValuePair<string, OrderByDirection>>();
            List<string> sql = new List<string>();
            for (int i = 0; i < pairs.Length; i++)
            {
                string property = Convert.ToString(pairs[i]);
                OrderByDirection dir = OrderByDirection.Ascending;
                if (i + 1 < pairs.Length && pairs[i + 1] is OrderByDirection)
                {
                    dir = (OrderByDirection)pairs[++i];
                }
                PropertyMap p = ItemMap.Find(property);
                if (p == null)
                {
                    return new Result("Welririx.Core.Business", -1, ResultSeverity.Error, "Unknown property '" + property + "' of " + ItemMap.CommonID);
                }
                _sort.Add(new KeyValuePair<string, OrderByDirection>(p.Property, dir));
                sql.Add(p.Column + (dir == OrderByDirection.Descending ? " DESC" : " ASC"));
            }
            _orderBy = sql.Count > 0 ? string.Join(", ", sql) : null;
            Sort();
            return Result.Success;
        }

        private void Sort()
        {
            List<T> sorted = new List<T>(_items);
            sorted.Sort((a, b) =>
            {
                foreach (KeyValuePair<string, OrderByDirection> s in _sort)
                {
                    int c = Comparer.Default.Compare(a.GetProperty(s.Key), b.GetProperty(s.Key));
                    if (c != 0)
                    {
                        return s.Value == OrderByDirection.Descending ? -c : c;
                    }
                }
                return _items.IndexOf(a).CompareTo(_items.IndexOf(b));
            });
            _items.Clear();
            _items.AddRange(sorted);
        }

        #endregion

        #region save and state

        public Result Update()
        {
            Result outcome = Result.Success;
            foreach (T item in _items)
            {
                if (item.IsNew || item.IsDirty())
                {
                    outcome += item.Update();
                }
            }
            return outcome;
        }

        public Result Update(SqliteConnection c, SqliteTransaction t)
        {
            Result outcome = Result.Success;
            foreach (T item in _items)
            {
                if (item.IsNew || item.IsDirty())
                {
                    outcome += item.Update(c, t);
                }
            }
            return outcome;
        }

        public Result Delete()
        {
            Result outcome = Result.Success;
            foreach (T item in _items)
            {
                outcome += item.Delete();
            }
            Clear();
            return outcome;
        }

        public bool IsDirty()
        {
            if (_changed)
            {
                return true;
            }
            foreach (T item in _items)
            {
                if (item.IsNew || item.IsDirty())
                {
                    return true;
                }
            }
            return false;
        }

        public void SetDirty()
        {
            _changed = true;
        }

        public void SetClean()
        {
            _changed = false;
            foreach (T item in _items)
            {
                item.SetClean();
            }
        }

        public virtual object GetProperty(string name)
        {
            System.Reflection.PropertyInfo pi = Component.Reflected(GetType(), name);
            return pi != null && pi.CanRead ? pi.GetValue(this, null) : null;
        }

        public virtual void SetProperty(string name, object value)
        {
            System.Reflection.PropertyInfo pi = Component.Reflected(GetType(), name);
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(this, ValueConverter.To(value, pi.PropertyType), null);
            }
        }

        void ICloneTarget.ClearItems()
        {
            Clear();
        }

        void ICloneTarget.AddItem(Component item)
        {
            Add((T)item);
        }

        #endregion

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
