namespace ToolBox.Azure
{
	using Microsoft.WindowsAzure.Storage.Table;
	public static partial class AzureToolbox
	{
		private sealed partial class CopyState
		{
			/// <summary>
			/// Writes one entity into the destination table and reports the progress every
			/// ReportInterval entities.
			/// </summary>
			public void CopyEntity(DynamicTableEntity entity)
			{
				this.DestTable.Execute(TableOperation.InsertOrReplace(entity), null, null);
				int processed;
				lock (this.SyncLock)
				{
					processed = ++this.ProcessedCount;
				}
				if (this.ProgressCallback != null && processed % this.ReportInterval == 0)
				{
					this.ProgressCallback.Invoke(string.Format("{0} -> {1}: {2}/{3}", this.SourceTableName, this.DestTableName, processed, this.TotalCount), processed * 100 / this.TotalCount);
				}
			}
		}
	}
}
