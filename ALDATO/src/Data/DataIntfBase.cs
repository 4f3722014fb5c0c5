using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ALDATO.Data
{
    /// <summary>
    /// Base of all data objects: holds the attached data interfaces (thread-safe, as workers add
    /// in parallel), raises property changes and writes the attached objects as indexes into
    /// SerializationContext.DataIntfs.
    /// </summary>
    public abstract class DataIntfBase : IDataIntfBase, INotifyPropertyChanged
    {
        readonly List<object> dataIntfs = new List<object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public object DebugOut { get; set; } // für Tracen von Ausgaben

        #region data interfaces
        /// <summary>
        /// Returns a snapshot, so callers may enumerate while other threads add.
        /// </summary>
        public IEnumerable<T> GetDataIntfs<T>() where T : class
        {
            lock (dataIntfs)
                return dataIntfs.OfType<T>().ToArray();
        }

        public IEnumerable<object> GetDataIntfs()
        {
            return GetDataIntfs<object>();
        }

        public IEnumerable<object> GetDataIntfs(Func<object, bool> predicate)
        {
            return GetDataIntfs<object>().Where(predicate);
        }

        public T GetDataIntf<T>(bool errorIfNotFound = true) where T : class
        {
            T result = GetDataIntfs<T>().FirstOrDefault();
            if (result == null && errorIfNotFound)
                throw new KeyNotFoundException("data interface not found: " + typeof(T).Name);
            return result;
        }

        /// <summary>
        /// Null and an object already attached are ignored.
        /// </summary>
        public virtual void AddDataIntf(object item)
        {
            if (item == null)
                return;
            lock (dataIntfs)
            {
                if (!dataIntfs.Any(e => ReferenceEquals(e, item)))
                    dataIntfs.Add(item);
            }
        }

        public void AddDataIntfs(IEnumerable<object> collection)
        {
            foreach (object item in collection)
                AddDataIntf(item);
        }

        /// <summary>
        /// Removes every attached object except those in keep.
        /// </summary>
        protected void ClearDataIntfs(IEnumerable<object> keep)
        {
            lock (dataIntfs)
                dataIntfs.RemoveAll(e => !keep.Any(k => ReferenceEquals(k, e)));
        }
        #endregion

        #region serialization
        /// <summary>
        /// Adds the attached data objects, recursively and each once, to context.DataIntfs; the
        /// object itself is skipped, so cycles end.
        /// </summary>
        public virtual void SerializeCollectDataObjects(SerializationContext context)
        {
            foreach (IDataIntfBase dataIntf in GetDataIntfs<IDataIntfBase>())
            {
                if (ReferenceEquals(dataIntf, this) || context.DataIntfs.Any(e => ReferenceEquals(e, dataIntf)))
                    continue;
                context.DataIntfs.Add(dataIntf);
                dataIntf.SerializeCollectDataObjects(context);
            }
        }

        /// <summary>
        /// Writes the indexes of the attached objects in context.DataIntfs as one list.
        /// </summary>
        public virtual void Serialize(SerializationContext context)
        {
            context.Writer.WriteListBegin();
            foreach (IDataIntfBase dataIntf in GetDataIntfs<IDataIntfBase>())
            {
                int index = context.DataIntfs.FindIndex(e => ReferenceEquals(e, dataIntf));
                if (index >= 0)
                    context.Writer.Write(index);
            }
            context.Writer.WriteListEnd();
        }

        public virtual void Deserialize(SerializationContext context)
        {
            context.Reader.ReadListBegin();
            while (!context.Reader.IsEndOfList())
                AddDataIntf(context.DataIntfs[context.Reader.Read<int>()]);
            context.Reader.ReadListEnd();
        }

        /// <summary>
        /// Writes a value the writer has no type for (numbers, dates, nullables) as invariant
        /// text; null stays null.
        /// </summary>
        protected static void WriteValue(SerializationContext context, object value)
        {
            if (value is double)
                value = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            else if (value is DateTime)
                value = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            else if (value is Enum)
                value = Convert.ToInt64(value);
            context.Writer.Write(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        protected static T? ReadValue<T>(SerializationContext context) where T : struct
        {
            string s = context.Reader.Read<string>();
            if (s == null)
                return null;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), long.Parse(s, CultureInfo.InvariantCulture));
            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (typeof(T) == typeof(TimeSpan))
                return (T)(object)TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
