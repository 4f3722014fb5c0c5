/*
 * Declares two sealed attributes on a shared cache base, each either forwarding a type string and
 * validation-day count to it or using its parameterless constructor.
 */
using System.Collections.Concurrent;

namespace ALDATO.EcoSystem
{
    public sealed class CacheAzureAttribute:CacheBaseAttribute
    {
				public CacheAzureAttribute(string type, int validationDays) : base(type, validationDays) {}

				public CacheAzureAttribute() {}
    }

    public sealed class CacheLocalAttribute:CacheBaseAttribute
    {
				public CacheLocalAttribute(string type, int validationDays) : base(type, validationDays) {}

				public CacheLocalAttribute() {}
    }
}
