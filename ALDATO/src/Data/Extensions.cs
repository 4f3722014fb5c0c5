using System;
using System.Linq;
using ALDATO.EcoSystem;
using ToolBox;

namespace ALDATO.Data
{
    public static class Extensions
    {
        /// <summary>
        /// Attaches an Error built from the exception to the media item; a cancellation is no
        /// error and is skipped.
        /// </summary>
        public static void AddExceptionError(this IMediaItem mediaItem, Exception ex, string textUser = null, string location = null)
        {
            if (ex is OperationCanceledException)
                return;
            var error = new Error
            {
                TextUser = textUser ?? ex.Message,
                TextExceptions = ex.GetCompleteMessage(false),
                TimeStamp = DateTime.Now,
                Location = location ?? (ex.TargetSite != null ? ex.TargetSite.DeclaringType + "." + ex.TargetSite.Name : null),
                Callstack = ex.StackTrace == null ? null : string.Join("\r\n", ex.StackTrace.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
            };
            mediaItem.AddDataIntf(error);
        }
    }
}
