/*
 * A numeric criterion that converts DateTime values to their OLE Automation day numbers.
 */
using System;

namespace ToolBox
{
    public class DateCriterion : NumericCriterion
    {
        public DateCriterion(string name, double weight, bool ascending = true) : base(name, weight, ascending) { }

        protected override double ConvertValue(object value)
        {
            // Unboxing throws InvalidCastException for anything other than a boxed DateTime.
            return ((DateTime)value).ToOADate();
        }
    }
}
