using System;

namespace ToolBox
{
    /// <summary>
    /// Base for objects that hold resources: Dispose runs <see cref="DisposeManagedResources"/>
    /// once, however often it is called.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// True once the object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            DisposeManagedResources();
        }

        /// <summary>
        /// Releases the managed resources of the object.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }
    }
}
