using System;
using System.Collections;
using System.Linq;

namespace ToolBox
{
    /// <summary>
    /// Критерий со значением, которое может быть распределено в границах (Min, Max)
    /// </summary>
    public class NumericCriterion : BaseCriterion
    {
        private double rangeLength;
        private double lower;
        private double upper;
        private double? min;
        private double? max;
        private bool ascending;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="name">Название</param>
        /// <param name="weight">Вес критерия</param>
        /// <param name="ascending">Нюанс: true - чем выше значение критерия тем лучше, false - чем ниже значение критерия тем лучше</param>
        public NumericCriterion(string name, double weight, bool ascending = true)
            : base(name, weight)
        {
            this.Ascending = ascending;
        }

        public double? Min
        {
            get { return min; }
            set
            {
                min = value;
            }
        }

        public double? Max
        {
            get { return max; }
            set
            {
                max = value;
            }
        }

        public bool Ascending
        {
            get { return ascending; }
            set { ascending = value; }
        }

        protected virtual double ConvertValue(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToOADate();
            }
            return Convert.ToDouble(value);
        }

        public override void PreviewValues(IEnumerable values, IEnumerable items)
        {
            // A bound that is set is kept; a missing one is computed from the non-null values of
            // this call, so every call scans its own values again.
            lower = Min ?? double.MaxValue;
            upper = Max ?? double.MinValue;
            // если определние границ не указаны
            if (Min == null || Max == null)
            {
                foreach (var entity in values)
                {
                    // пустые не обрабатываем
                    if (entity != null)
                    {
                        double currentItem = ConvertValue(entity);
                        if (Min == null) lower = Math.Min(lower, currentItem);
                        if (Max == null) upper = Math.Max(upper, currentItem);
                    }
                }
            }
            // With no non-null values the bounds stay reversed and this is negative, so every
            // value then scores 1.
            rangeLength = upper - lower;
        }

        public override double ScoreValue(object value, object item)
        {
            if (value == null)
            {
                return ScoreForNullValue;
            }

            double currentValue = ConvertValue(value);
            // A zero-width range, or one not yet previewed, gives every value the full score of 1.
            double score = 1;
            if (rangeLength > 0)
            {
                if (Ascending)
                {
                    // E.g. with Min 10 and Max 20, a value of 15 gives 0.5. With Ascending false,
                    // 20 gives 0 and 10 gives 1.
                    score = (currentValue - lower) / rangeLength;
                }
                else
                {
                    score = (upper - currentValue) / rangeLength;
                }
                // Values outside fixed bounds are clamped, e.g. 25 gives 1.5, then 1.
                score = Math.Min(1, score);
                score = Math.Max(0, score);
            }
            return score;
        }
    }
}
