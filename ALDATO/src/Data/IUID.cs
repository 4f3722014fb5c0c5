/*
 * Typed external identifier; GetUIDIntfs matches Type against GUIDs such as those in
 * WellKnownUIDs.
 */
using System;

namespace ALDATO.Data
{
    public interface IUID : IDataIntfBase
    {
        Guid Type { get;}
        String Value { get; }
        String SubValue { get; }
    }
}
