using System;
using System.Threading;

namespace MTBGUI.Panels
{
    /// <summary>
    /// Handed to work that runs behind a panel: its cancellation, where it reports progress
    /// (a double from 0 to 1) and the caller's state.
    /// </summary>
    public class WaitDialogInfo
    {
        public CancellationToken CancellationToken { get; set; }

        public IProgress<object> Progress { get; set; }

        public object State { get; set; }
    }
}
