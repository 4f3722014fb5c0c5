/*
 * Tags a class with a GUID ID; a class takes only one, and subclasses inherit it.
 */
using System;


namespace ALDATO.EcoSystem
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ProceedingAttribute : Attribute
    {
        private Guid id;

        /// <summary>Constructor of the attribute</summary>
        public ProceedingAttribute(string sGuid)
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
