using System.Collections.Generic;

namespace ToolBox
{
	public class Scorer<T>
	{
		public static IEnumerable<T> GetRow(T[,] arr, int rowIndex)
		{
			// rowIndex fixes the second index while this walks the first dimension.
			for(int i = arr.GetLowerBound(0); i <= arr.GetUpperBound(0); ++i)
			{
				yield return arr[i, rowIndex];
			}
		}
		public static IEnumerable<T> GetColumn(T[,] arr, int columnIndex)
		{
			// columnIndex fixes the first index while this walks the second dimension.
			for(int i = arr.GetLowerBound(1); i <= arr.GetUpperBound(1); ++i)
			{
				yield return arr[columnIndex, i];
			}
		}
	}
}
