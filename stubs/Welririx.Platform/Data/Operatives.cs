// Stand-in for the Welririx platform: query operatives (Welririx.Core.Data). Not the real product.
using System;
using System.Collections.Generic;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal,
        EqualTo = Equal,
        Equals = Equal,
        NotEqual,
        Like,
        IsNot,
        LessThan,
        GreaterThan,
        LessOrEqual,
        GreaterOrEqual
    }

    public enum Concatinator
    {
        None,
        And,
        Or
    }

    public enum OrderByDirection
    {
        Ascending,
        Descending
    }

    [Serializable]
    public abstract class DBOperative
    {
    }

    [Serializable]
    public class DBOperativeCollection : List<DBOperative>
    {
        public new void Add(DBOperative op)
        {
            base.Add(op);
        }

        public new void Clear()
        {
            base.Clear();
        }
    }

    [Serializable]
    public class IDOperativeByCommonID : DBOperative
    {
        public string Product;
        public string BindPath;
        public ComparisonOperator Operator;
        public object Value;
        public OrderByDirection? Direction;

        public IDOperativeByCommonID(string product, string bindPath, ComparisonOperator op, object value)
        {
            Product = product;
            BindPath = bindPath;
            Operator = op;
            Value = value;
        }

        public IDOperativeByCommonID(string product, string bindPath, OrderByDirection dir)
        {
            Product = product;
            BindPath = bindPath;
            Direction = dir;
        }
    }

    [Serializable]
    public class IDOpNestCollection : DBOperative
    {
        public DBOperativeCollection Operatives;
        public Concatinator Inner;
        public Concatinator Outer;

        public IDOpNestCollection(DBOperativeCollection ops, Concatinator inner, Concatinator outer)
        {
            Operatives = ops ?? new DBOperativeCollection();
            Inner = inner;
            Outer = outer;
        }
    }
}
