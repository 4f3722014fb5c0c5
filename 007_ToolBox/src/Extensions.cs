using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolBox
{
	public static class Extensions
	{
		public static IEnumerable<T> Distinct<T, TSub>(this IEnumerable<T> en, Func<T, TSub> evaluate)
		{
			HashSet<TSub> hs = new HashSet<TSub>();
			foreach (T oneEn in en)
			{
				// Keeps the first item for each key and drops later duplicates.
				if (!hs.Add(evaluate(oneEn)))
				{
					continue;
				}

				yield return oneEn;
			}
		}

		public static IEnumerable<IEnumerable<T>> ChunkBy<T>(this IEnumerable<T> en, int size)
		{
			IEnumerator<T> enumerator = en.GetEnumerator();
			while (enumerator.MoveNext())
			{
				// ToArray must drain each chunk before the next MoveNext, because all chunks share
				// one enumerator. With five items and size 2 this yields [1,2], [3,4], [5].
				yield return enumerator.TakeFromCurrent(size).ToArray();
			}
		}

		public static IEnumerable<T> TakeFromCurrent<T>(this IEnumerator<T> en, int size)
		{
			// The caller must already have called MoveNext. The last item is not followed by
			// MoveNext, so the outer loop's call moves on.
			while (size > 0)
			{
				yield return en.Current;

				if (--size > 0 && !en.MoveNext())
				{
					yield break;
				}
			}
		}
	}
}
