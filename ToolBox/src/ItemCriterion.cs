/*
 * Scores a value by converting it to the key type and looking it up in a caller-supplied
 * dictionary of scores. There are separate fallbacks for null values and for keys not in the
 * dictionary. PreviewValues only checks that the dictionary's scores lie in 0..1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ToolBox
{
    /// <summary>
    /// Item criterion
    /// </summary>
    public class ItemCriterion<T> : BaseCriterion
    {
        #region fields

        protected IDictionary<T, double> itemValues;
        private double? scoreForItemNotFound;
        #endregion

        /// <param name="itemValues">Item values</param>
        public ItemCriterion(string name, double weight, IDictionary<T, double> itemValues)
            : base(name, weight)
        {
            // The dictionary is kept by reference, so later changes to it affect scoring.
            this.itemValues = itemValues;
        }

        /// <summary>
        /// Если null - то будет вызван exception
        /// </summary>
        public double? ScoreForItemNotFound
        {
            get { return scoreForItemNotFound; }
            set { scoreForItemNotFound = value; }
        }

        /// <summary>
        /// Проверяем, что все значения словаря в нужном диапазоне
        /// </summary>
        public override void PreviewValues(IEnumerable values, IEnumerable items)
        {
            // The passed values and items are ignored, and an empty dictionary makes Max throw.
            if (itemValues.Values.Max() > 1 ||
                itemValues.Values.Min() < 0)
            {
                throw new Exception("Все значения должны быть в диапазоне от 0 до 1");
            }
        }

        public override double ScoreValue(object value, object item)
        {
            if (value == null)
            {
                return ScoreForNullValue;
            }

            double score = 0;
            // Convert.ChangeType turns, for example, the int 3 into "3" when T is string. A value
            // that cannot convert throws before any fallback is tried.
            T itemValue = (T)Convert.ChangeType(value, typeof(T));
            if (itemValues.TryGetValue(itemValue, out score))
            {
                return score;
            }
            else if (ScoreForItemNotFound != null)
            {
                // This fallback is not range-checked by PreviewValues.
                return ScoreForItemNotFound.Value;
            }
            else
            {
                throw new Exception(string.Format("Unknown Value '{0}'", value));
            }
        }
    }
}
