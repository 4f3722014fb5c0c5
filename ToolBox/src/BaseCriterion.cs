using System;
using System.Collections;

namespace ToolBox
{
    /// <summary>
    /// Base of every criterion that <see cref="Scorer{T}"/> applies. A criterion turns one value of
    /// an item into a score between 0 and 1, which the scorer weighs with <see cref="Weight"/>.
    /// </summary>
    public abstract class BaseCriterion
    {
        /// <param name="name">Name; without <see cref="GetCritValue"/> the property or field of
        /// this name is read from each item</param>
        /// <param name="weight">Weight of the criterion</param>
        protected BaseCriterion(string name, double weight)
        {
            Name = name;
            Weight = weight;
        }

        /// <summary>
        /// Name of the criterion and, without <see cref="GetCritValue"/>, of the item's member
        /// that holds the value.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Weight of the criterion in the weighted average.
        /// </summary>
        public double Weight { get; private set; }

        /// <summary>
        /// Score given to a null value.
        /// </summary>
        public double ScoreForNullValue { get; set; }

        /// <summary>
        /// Decides which items the criterion applies to; null applies it to every item.
        /// </summary>
        public Func<object, bool> HandleItem { get; set; }

        /// <summary>
        /// Gets the value from an item; null reads the item's member named <see cref="Name"/>.
        /// </summary>
        public Func<object, object> GetCritValue { get; set; }

        /// <summary>
        /// Sees all values (and their items) before any is scored, e.g. to find bounds.
        /// </summary>
        public abstract void PreviewValues(IEnumerable values, IEnumerable items);

        /// <summary>
        /// Score of one value, between 0 and 1.
        /// </summary>
        public abstract double ScoreValue(object value, object item);
    }
}
