// Stand-in for the Welririx platform: paged result tables (Welririx.Core.Data.Paging). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data.Paging
{
    public class PagerEventArgs : EventArgs
    {
        public PagerEventArgs()
        {
        }

        public int Page { get; private set; }
        public int PageSize { get; private set; }

        public PagerEventArgs(int page, int pageSize)
        {
            Page = page;
            PageSize = pageSize;
        }
    }

    public class DataTablePager : DataTable
    {
        public event EventHandler<PagerEventArgs> AfterPage;

        public DataTablePager()
        {
        }

        public DataTablePager(string tableName) : base(tableName)
        {
        }

        public int PageNumber { get; private set; }
        public int PageSize { get; private set; }

        public DataTable DataTable
        {
            get { return this; }
        }

        public Result GetPage(int page, int pageSize)
        {
            PageNumber = page;
            PageSize = pageSize;
            EventHandler<PagerEventArgs> handler = AfterPage;
            if (handler != null)
            {
                handler(this, new PagerEventArgs(page, pageSize));
            }
            return Result.Success;
        }

        public void SetClean()
        {
            AcceptChanges();
        }

        protected override DataTable CreateInstance()
        {
            return new DataTablePager();
        }

        public new DataTablePager Copy()
        {
            DataTablePager copy = new DataTablePager(TableName);
            foreach (DataColumn col in Columns)
            {
                DataColumn c = copy.Columns.Add(col.ColumnName, col.DataType);
                c.Caption = col.Caption;
                CopyProperties(col.ExtendedProperties, c.ExtendedProperties);
            }
            foreach (DataRow row in Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    copy.Rows.Add(row.ItemArray);
                }
            }
            CopyProperties(ExtendedProperties, copy.ExtendedProperties);
            copy.AcceptChanges();
            copy.PageNumber = PageNumber;
            copy.PageSize = PageSize;
            return copy;
        }

        private static void CopyProperties(PropertyCollection from, PropertyCollection to)
        {
            foreach (DictionaryEntry e in from)
            {
                to[e.Key] = e.Value;
            }
        }
    }

    public class DataSetPager
    {
        private readonly List<DataTablePager> _tables = new List<DataTablePager>();

        public DataSetPager()
        {
        }

        public DataSetPager(params DataTablePager[] tables)
        {
            _tables.AddRange(tables);
        }

        public List<DataTablePager> Tables
        {
            get { return _tables; }
        }
    }
}
