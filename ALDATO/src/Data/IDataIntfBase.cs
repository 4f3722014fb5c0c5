/*
 * Base contract for data objects that hold attached sub-objects looked up by type, and that
 * SerializationContext writes and reads.
 */
using System;
using System.Collections.Generic;

namespace ALDATO.Data
{
    public interface IDataIntfBase
    {
        IEnumerable<T> GetDataIntfs<T>() where T: class;
        T GetDataIntf<T>(bool errorIfNotFound=true) where T : class;
        void AddDataIntf(object item);
        void AddDataIntfs(IEnumerable<object> collection);
        Object DebugOut { get; set; } // für Tracen von Ausgaben

        /// <summary>
        /// SerializationContext calls this on each root object before Serialize, passing the same
        /// context.
        /// </summary>
        void SerializeCollectDataObjects(SerializationContext context);
        void Serialize(SerializationContext context);
        void Deserialize(SerializationContext context);
    }
}
