// Stand-in for the host application's framework: the id, filter and sort collections of Syrofen.Support.Support.
using System.Collections.Generic;
using Syrofen.Domain;

namespace Syrofen.Support.Support
{
    public class HmIDCollection : List<int>
    {
        public HmIDCollection(int capacity) : base(capacity)
        {
        }
    }

    public enum ComparisonOperator
    {
        Equals
    }

    public class FilterContext
    {
        public FilterContext(IField field, ComparisonOperator comparisonOperator, object value)
        {
            // Equals is the only comparison there is.
            Field = field;
            Value = value;
        }

        public IField Field { get; private set; }

        public object Value { get; private set; }
    }

    public class FilterContextCollection : List<FilterContext>
    {
        public FilterContextCollection(int capacity) : base(capacity)
        {
        }

        public void Add(IField field, ComparisonOperator comparisonOperator, object value)
        {
            Add(new FilterContext(field, comparisonOperator, value));
        }
    }

    public class SortContextCollection
    {
    }
}
