using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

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

		/// <summary>
		/// Runs the action for each item, in order.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> en, Action<T> action)
		{
			foreach (T oneEn in en)
			{
				action(oneEn);
			}
		}

		/// <summary>
		/// Runs the action for each item with its zero-based index, in order.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> en, Action<T, int> action)
		{
			int index = 0;
			foreach (T oneEn in en)
			{
				action(oneEn, index++);
			}
		}

		/// <summary>
		/// Adds the items one by one.
		/// </summary>
		public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				collection.Add(item);
			}
		}

		/// <summary>
		/// Base64 of the UTF-8 bytes of the text.
		/// </summary>
		public static string ToUtf8Base64(this string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Elapsed time in milliseconds, with fractions.
		/// </summary>
		public static double ElapsedmsExact(this Stopwatch sw)
		{
			return sw.ElapsedTicks * 1000.0 / Stopwatch.Frequency;
		}

		/// <summary>
		/// Elapsed time in seconds, with fractions.
		/// </summary>
		public static double ElapsedSecondsExact(this Stopwatch sw)
		{
			return (double)sw.ElapsedTicks / Stopwatch.Frequency;
		}

		/// <summary>
		/// The messages of the exception and all its inner exceptions, one per line, optionally
		/// with their stack traces.
		/// </summary>
		public static string GetCompleteMessage(this Exception ex, bool withStackTrace)
		{
			StringBuilder sb = new StringBuilder();
			AppendMessage(sb, ex, withStackTrace, 0);
			return sb.ToString();
		}

		private static void AppendMessage(StringBuilder sb, Exception ex, bool withStackTrace, int level)
		{
			sb.Append(' ', level * 2).Append(ex.GetType().Name).Append(": ").AppendLine(ex.Message);
			if (withStackTrace && ex.StackTrace != null)
			{
				sb.AppendLine(ex.StackTrace);
			}
			IEnumerable<Exception> inner = ex is AggregateException
				? ((AggregateException)ex).InnerExceptions
				: (IEnumerable<Exception>)new[] { ex.InnerException };
			foreach (Exception oneInner in inner.Where(e => e != null))
			{
				AppendMessage(sb, oneInner, withStackTrace, level + 1);
			}
		}

		/// <summary>
		/// Reads the size, the bits per sample and the number of colour channels from the frame
		/// header of a JPEG. True once the frame header was found.
		/// </summary>
		public static bool GetJpegHeaderInfo(this byte[] data, out int width, out int height, out int colorDepth, out int colorChannels)
		{
			width = 0;
			height = 0;
			colorDepth = 0;
			colorChannels = 0;
			try
			{
				using (var ms = new MemoryStream(data))
				using (var reader = new BinaryReader(ms))
				{
					if (ByteUtils.ReadBigEndianUInt16(reader) != 0xFFD8)
					{
						return false;
					}
					while (reader.ReadByte() == 0xFF)
					{
						byte marker = reader.ReadByte();
						long pos = ms.Position;
						ushort len = ByteUtils.ReadBigEndianUInt16(reader);
						// SOF0..SOF3: baseline, extended, progressive and lossless frames.
						if (marker >= 0xC0 && marker <= 0xC3)
						{
							colorDepth = reader.ReadByte();
							height = ByteUtils.ReadBigEndianUInt16(reader);
							width = ByteUtils.ReadBigEndianUInt16(reader);
							colorChannels = reader.ReadByte();
							return true;
						}
						ms.Position = pos + len;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
