using System;

namespace ToolBox
{
    /// <summary>
    /// Base for objects that hold resources: Dispose runs <see cref="DisposeManagedResources"/>
    /// once, however often it is called.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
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
