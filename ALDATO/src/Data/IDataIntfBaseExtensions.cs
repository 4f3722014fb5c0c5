/*
 * Filters an object's attached IUID entries by their Type GUID; the result is lazy and may be
 * empty.
 */
using System;
using System.Collections.Generic;

using System.Linq;

namespace ALDATO.Data
{
    public static class IDataIntfBaseExtensions
    {
        public static IEnumerable<IUID> GetUIDIntfs(this IDataIntfBase dataIntf, Guid type)
        {
            return dataIntf.GetDataIntfs<IUID>().Where(e => e.Type == type);
        }
    }
}
