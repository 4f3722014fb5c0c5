/*
 * Table and blob helpers for Azure Storage. BuildContainerName turns a free-form string into a
 * container-style name. CopyTableData reads every source entity, or at most MaxCount, into memory,
 * then copies them in parallel through a shared CopyState. ExecuteQuerySegmentedAsync wraps the
 * Begin/End segmented query pair in a Task and links it to a CancellationToken. AzureSpeedTest
 * times one blob download and maps the rate to a level from 0 to 4.
 */
namespace ToolBox.Azure
{
	using Microsoft.WindowsAzure.Storage;
	using Microsoft.WindowsAzure.Storage.Blob;
	using Microsoft.WindowsAzure.Storage.Table;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	#pragma warning disable 1572, 1573
	public static partial class AzureToolbox
	{
		public static string BuildContainerName(string name)
		{
			// For example, "--My_Box" becomes "--my_box". Leading dashes are skipped, the
			// underscore is dropped, and the result is "mybox". A single "A" is padded to "a00".
			string result = name.ToLowerInvariant();
			IEnumerable<char> trimmed = result.SkipWhile(IsNotLetterOrDigit);
			// Leading characters were already skipped, so a hyphen can only appear after the first
			// letter or digit.
			result = new string(trimmed.Where(IsContainerNameChar).Take(63).ToArray());
			while (result.Length < 3)
			{
				result += '0';
			}
			return result;
		}
		/// <summary>
		/// The callback gets a message and a percentage, 0 before the copy and 100 after it. The
		/// source table is also created if it is missing, so an absent source copies nothing.
		/// </summary>
		public static void CopyTableData(string srcConnStr, string srcTableName, string destConnStr, string destTableName = null, Action<string, int> progressCB = null, int? MaxCount = null)
		{
			CopyState state = new CopyState();
			state.SourceTableName = srcTableName;
			state.DestTableName = destTableName;
			state.ProgressCallback = progressCB;
			if (state.DestTableName == null)
			{
				state.DestTableName = state.SourceTableName;
			}
			CloudStorageAccount sourceAccount = CloudStorageAccount.Parse(srcConnStr);
			CloudStorageAccount destAccount = CloudStorageAccount.Parse(destConnStr);
			CloudTable sourceTable = sourceAccount.CreateCloudTableClient().GetTableReference(state.SourceTableName);
			sourceTable.CreateIfNotExists(null, null);
			state.DestTable = destAccount.CreateCloudTableClient().GetTableReference(state.DestTableName);
			state.DestTable.CreateIfNotExists(null, null);
			if (state.ProgressCallback != null)
			{
				state.ProgressCallback.Invoke(string.Format(RuntimeChecks.GetString(1151408520), state.SourceTableName, state.DestTableName), 0);
			}
			Stopwatch stopwatch = Stopwatch.StartNew();
			TableQuery<DynamicTableEntity> tableQuery = new TableQuery<DynamicTableEntity>();
			if (MaxCount.HasValue)
			{
				tableQuery = tableQuery.Take(MaxCount);
			}
			// All matching entities are loaded into memory before any write starts.
			DynamicTableEntity[] entities = sourceTable.ExecuteQuery(tableQuery, null, null).ToArray();
			if (MaxCount.HasValue)
			{
				// Trims the array again so the count never exceeds MaxCount, whatever the query
				// returned.
				entities = entities.Take(MaxCount.Value).ToArray();
			}
			state.TotalCount = entities.Length;
			if (state.ProgressCallback != null)
			{
				state.ProgressCallback.Invoke(string.Format(RuntimeChecks.GetString(1151408559), state.SourceTableName, state.DestTableName, state.TotalCount, stopwatch.ElapsedMilliseconds), 0);
			}
			if (state.TotalCount <= 0)
			{
				// An empty source ends here, after the count report but with no final 100 report.
				return;
			}
			// Progress is reported about every 1% but never more often than every 500 entities.
			// For example, 120,000 entities give 1200, while 10,000 give 500.
			state.ReportInterval = Math.Max(500, state.TotalCount / 100);
			state.ProcessedCount = 0;
			state.SyncLock = new object();
			stopwatch.Restart();
			ParallelOptions parallelOptions = new ParallelOptions();
			parallelOptions.MaxDegreeOfParallelism = 50;
			// Up to 50 entities are written at once. Each CopyEntity call shares the counters and
			// SyncLock set up above.
			Parallel.ForEach(entities, parallelOptions, state.CopyEntity);
			if (state.ProgressCallback != null)
			{
				state.ProgressCallback.Invoke(string.Format(RuntimeChecks.GetString(1151408614), state.SourceTableName, state.DestTableName, state.ProcessedCount, stopwatch.ElapsedMilliseconds), 100);
			}
		}
		public static string AzureRuntimeFolder()
		{
			return Path.GetDirectoryName(typeof(AzureToolbox).Assembly.Location);
		}
		public static Task<TableQuerySegment<T>> ExecuteQuerySegmentedAsync<T>(this CloudTable tbl, TableQuery<T> query, TableContinuationToken continuationToken, CancellationToken token) where T : ITableEntity, new()
		{
			return tbl.ExecuteQuerySegmentedAsync(query, continuationToken, null, null, token);
		}
		/// <summary>
		/// With no options or context, the shorter Begin overload is used. The token is registered
		/// only after Begin returns, so cancelling before that point has no effect on the request.
		/// </summary>
		public static Task<TableQuerySegment<TElement>> ExecuteQuerySegmentedAsync<TElement>(this CloudTable tbl, TableQuery<TElement> query, TableContinuationToken continuationToken, TableRequestOptions opt, OperationContext ctx, CancellationToken token) where TElement : ITableEntity, new()
		{
			SegmentState<TElement> state = new SegmentState<TElement>();
			state.Table = tbl;
			ICancellableAsyncResult result = null;
			if (opt == null && ctx == null)
			{
				result = state.Table.BeginExecuteQuerySegmented<TElement>(query, continuationToken, null, null);
			}
			else
			{
				result = state.Table.BeginExecuteQuerySegmented<TElement>(query, continuationToken, opt, ctx, null, null);
			}
			// The registration is kept in state so EndSegment can dispose it once the segment
			// completes.
			state.CancelRegistration = token.Register(result.Cancel);
			return Task.Factory.FromAsync(result, state.EndSegment);
		}
		public static IEnumerable<T> ExecuteQuerySegmentedAsyncWait<T>(this CloudTable tbl, TableQuery<T> query, CancellationToken cancelToken) where T : ITableEntity, new()
		{
			throw new NotImplementedException(RuntimeChecks.GetString(1151408436));
		}
		/// <summary>
		/// Returns 4 above 16 Mbit/s, 3 above 6, 2 above 2, 1 above 1, and 0 otherwise. The
		/// measured rate is also passed out in speed.
		/// </summary>
		public static int AzureSpeedTest(CloudBlobContainer container, out double speed)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			ICloudBlob blob = container.GetBlockBlobReference(RuntimeChecks.GetString(1151408462));
			MemoryStream memoryStream = new MemoryStream();
			int result;
			try
			{
				blob.DownloadToStream(memoryStream, null, null, null);
				long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
				speed = memoryStream.Length * 8L;
				// Bits per millisecond divided by 1000 gives Mbit/s. For example, 2,000,000 bytes
				// in 1000 ms gives 16.0, which is not above 16, so the result is 3.
				speed = speed / elapsedMilliseconds / 1000.0;
				if (speed > 16.0)
				{
					result = 4;
				}
				else
				{
					if (speed > 6.0)
					{
						result = 3;
					}
					else
					{
						if (speed > 2.0)
						{
							result = 2;
						}
						else
						{
							if (speed > 1.0)
							{
								result = 1;
							}
							else
							{
								result = 0;
							}
						}
					}
				}
			}
			finally
			{
				memoryStream.Dispose();
			}
			return result;
		}
		private static bool IsNotLetterOrDigit(char c)
		{
			return !char.IsLetter(c) && !char.IsDigit(c);
		}
		private static bool IsContainerNameChar(char c)
		{
			return char.IsLetter(c) || char.IsDigit(c) || c == '-';
		}
		private sealed partial class CopyState
		{
			public CloudTable DestTable;

			public int TotalCount;

			public int ReportInterval;

			public int ProcessedCount;

			public object SyncLock;

			public string SourceTableName;

			public string DestTableName;

			public Action<string, int> ProgressCallback;
		}
		private sealed class SegmentState<TElement> where TElement : ITableEntity, new()
		{
			public CancellationTokenRegistration CancelRegistration;

			public CloudTable Table;

			/// <summary>
			/// Used as the FromAsync end method. It releases the cancellation registration before
			/// ending the query, so a completed request no longer holds a link to the token.
			/// </summary>
			public TableQuerySegment<TElement> EndSegment(IAsyncResult asyncResult)
			{
				this.CancelRegistration.Dispose();
				return this.Table.EndExecuteQuerySegmented<TElement>(asyncResult);
			}
		}
	}
}
