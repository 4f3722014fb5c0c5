using System;
using System.Collections.Generic;
using System.Reflection;

namespace ToolBox.Azure
{
    public abstract class TableEntityWrapper
    {
        protected TableEntityWrapper()
        { }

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
}
