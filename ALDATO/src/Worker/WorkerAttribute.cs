/*
 * Tags a class with a GUID ID; a class takes only one, and subclasses inherit it.
 */
using System;

namespace ALDATO.Worker
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class WorkerAttribute : Attribute
    {
        private Guid id;

        /// <summary>Constructor of the attribute</summary>
        public WorkerAttribute(string sGuid)
        {
            // A malformed string throws FormatException when the attribute is constructed.
            id = new Guid(sGuid);
        }

        public Guid ID
        {
            get { return id; }
        }
    }
}
