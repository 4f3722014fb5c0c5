using System;
using System.Collections;

namespace ToolBox
{
    /// <summary>
    /// Criterion with a yes/no value: true scores 1, false scores 0, null scores
    /// <see cref="BaseCriterion.ScoreForNullValue"/>.
    /// </summary>
    public class BooleanCriterion : BaseCriterion
    {
        public BooleanCriterion(string name, double weight)
            : base(name, weight)
        {
        }

        public override void PreviewValues(IEnumerable values, IEnumerable items)
        {
        }

        public override double ScoreValue(object value, object item)
        {
            if (value == null)
            {
                return ScoreForNullValue;
            }
            return Convert.ToBoolean(value) ? 1.0 : 0.0;
        }
    }
}
