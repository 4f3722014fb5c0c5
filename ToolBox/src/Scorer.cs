/*
 * Scores items by reflection. CalcScores runs each added criterion over the items it handles and
 * reads each item's value through the criterion's delegate or a public member named after the
 * criterion. It adds up weighted scores per item. The weighted average is then written back
 * through a public double ScoreValue or Score member. Criteria must be added before CalcScores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ToolBox
{
	public class Scorer<T>
	{
		private readonly List<BaseCriterion> criteria = new List<BaseCriterion>();

		/// <summary>
		/// Adds a criterion to the next <see cref="CalcScores"/>.
		/// </summary>
		public void AddCriterion(BaseCriterion criterion)
		{
			criteria.Add(criterion);
		}

		/// <summary>
		/// Scores the items in place: each item gets the weighted average of the scores of the
		/// criteria that handle it, written into its ScoreValue or Score member.
		/// </summary>
		public void CalcScores(IEnumerable<T> items)
		{
			// Copying to an array lets index i tie together the item, its sum and its weight
			// across all criteria.
			T[] arr = items.ToArray();
			double[] sums = new double[arr.Length];
			double[] weights = new double[arr.Length];
			foreach (BaseCriterion criterion in criteria)
			{
				// Indices of the items this criterion handles; a null HandleItem means every item.
				int[] handled = Enumerable.Range(0, arr.Length)
					.Where(i => criterion.HandleItem == null || criterion.HandleItem(arr[i])).ToArray();
				object[] values = handled.Select(i => criterion.GetCritValue != null
					? criterion.GetCritValue(arr[i])
					: GetMemberValue(arr[i], criterion.Name)).ToArray();
				// PreviewValues gets all of the criterion's values, in the order of handled,
				// before any single value is scored.
				criterion.PreviewValues(values, handled.Select(i => arr[i]).ToArray());
				for (int k = 0; k < handled.Length; k++)
				{
					sums[handled[k]] += criterion.Weight * criterion.ScoreValue(values[k], arr[handled[k]]);
					weights[handled[k]] += criterion.Weight;
				}
			}
			for (int i = 0; i < arr.Length; i++)
			{
				// An item that no criterion handled has weight 0 and gets score 0 rather than a
				// division by zero. Example: weights 2 and 1 with scores 0.5 and 0.8 give (1.0 +
				// 0.8) / 3 = 0.6.
				SetScore(arr[i], weights[i] > 0 ? sums[i] / weights[i] : 0);
			}
		}

		private static object GetMemberValue(object item, string name)
		{
			MemberInfo member = item.GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault();
			if (member is PropertyInfo)
			{
				return ((PropertyInfo)member).GetValue(item, null);
			}
			if (member is FieldInfo)
			{
				return ((FieldInfo)member).GetValue(item);
			}
			throw new MissingMemberException(item.GetType().Name, name);
		}

		private static void SetScore(object item, double score)
		{
			// ScoreValue is tried before Score, and for each name a writable double property comes
			// before a double field.
			foreach (string name in new[] { "ScoreValue", "Score" })
			{
				PropertyInfo pi = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				if (pi != null && pi.CanWrite && pi.PropertyType == typeof(double))
				{
					pi.SetValue(item, score, null);
					return;
				}
				FieldInfo fi = item.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
				if (fi != null && fi.FieldType == typeof(double))
				{
					fi.SetValue(item, score);
					return;
				}
			}
			throw new MissingMemberException(item.GetType().Name, "ScoreValue");
		}

		public static IEnumerable<T> GetRow(T[,] arr, int rowIndex)
		{
			// Walks dimension 0 with the second index fixed at rowIndex.
			for(int i = arr.GetLowerBound(0); i <= arr.GetUpperBound(0); ++i)
			{
				yield return arr[i, rowIndex];
			}
		}
		public static IEnumerable<T> GetColumn(T[,] arr, int columnIndex)
		{
			for(int i = arr.GetLowerBound(1); i <= arr.GetUpperBound(1); ++i)
			{
				yield return arr[columnIndex, i];
			}
		}
	}
}
