/*
 * Adapts any class with a parameterless constructor into an Azure table entity without changing
 * the class. The non-generic base holds a shared registry, filled by DefineTableKeys, that maps
 * each type to the members supplying its partition and row keys. The generic wrapper reads and
 * writes those keys by reflection on the wrapped object. The object's public properties are stored
 * and loaded by the storage library's user-object helpers. DefineTableKeys must run for T before
 * PartitionKey or RowKey is touched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace ToolBox.Azure
{
    public abstract class TableEntityWrapper
    {
        protected TableEntityWrapper()
        { }

        /// <summary>
        /// Item1 is the partition key member and Item2 the row key member, and KeyMember relies on
        /// this order.
        /// </summary>
        internal static Dictionary< Type, Tuple< MemberInfo, MemberInfo > > Registry = new Dictionary<Type, Tuple<MemberInfo, MemberInfo>>();

        public static void DefineTableKeys( Type type, MemberInfo partitionKeyMI, MemberInfo rowKeyPropMI )
        {
            // Removing first lets a type be redefined; Add would throw on a duplicate key. The
            // shared dictionary has no locking.
            if( Registry.ContainsKey( type ) )
            {
                Registry.Remove( type );
            }
            Registry.Add( type, new Tuple<MemberInfo, MemberInfo>( partitionKeyMI, rowKeyPropMI ) );
        }

    }

    /// <summary>
    /// A table entity over a plain object: its public properties are the entity's properties, and
    /// the members given to DefineTableKeys for its type are PartitionKey and RowKey.
    /// </summary>
    public class TableEntityWrapper<T> : TableEntityWrapper, ITableEntity where T : class, new()
    {
        /// <summary>
        /// Lets code constrained to new() create the wrapper, which then wraps a fresh T.
        /// </summary>
        public TableEntityWrapper() : this( new T() )
        { }

        public TableEntityWrapper( T wrappedObject )
        {
            WrappedObject = wrappedObject;
        }

        public T WrappedObject { get; private set; }

        public string PartitionKey
        {
            get { return GetKey( 0 ); }
            set { SetKey( 0, value ); }
        }

        public string RowKey
        {
            get { return GetKey( 1 ); }
            set { SetKey( 1, value ); }
        }

        public DateTimeOffset Timestamp { get; set; }

        public string ETag { get; set; }

        public void ReadEntity( IDictionary<string, EntityProperty> properties, OperationContext operationContext )
        {
            TableEntity.ReadUserObject( WrappedObject, properties, operationContext );
        }

        public IDictionary<string, EntityProperty> WriteEntity( OperationContext operationContext )
        {
            return TableEntity.WriteUserObject( WrappedObject, operationContext );
        }

        private static MemberInfo KeyMember( int index )
        {
            // Throws KeyNotFoundException when no keys were defined for T.
            Tuple<MemberInfo, MemberInfo> keys = Registry[ typeof( T ) ];
            return index == 0 ? keys.Item1 : keys.Item2;
        }

        private string GetKey( int index )
        {
            MemberInfo member = KeyMember( index );
            // Any member that is not a property is cast to FieldInfo, so other member kinds fail
            // with InvalidCastException.
            object value = member is PropertyInfo ? ( (PropertyInfo)member ).GetValue( WrappedObject ) : ( (FieldInfo)member ).GetValue( WrappedObject );
            // Invariant culture keeps the key text the same across machines, and a null key value
            // becomes an empty string.
            return Convert.ToString( value, CultureInfo.InvariantCulture );
        }

        private void SetKey( int index, string value )
        {
            MemberInfo member = KeyMember( index );
            if( member is PropertyInfo )
            {
                PropertyInfo property = (PropertyInfo)member;
                // Converts the key text back to the member's type, so "42" becomes the int 42 for
                // an int property.
                property.SetValue( WrappedObject, Convert.ChangeType( value, property.PropertyType, CultureInfo.InvariantCulture ) );
            }
            else
            {
                FieldInfo field = (FieldInfo)member;
                field.SetValue( WrappedObject, Convert.ChangeType( value, field.FieldType, CultureInfo.InvariantCulture ) );
            }
        }
    }
}
