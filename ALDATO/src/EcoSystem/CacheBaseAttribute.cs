/*
 * Collects cache validation periods keyed by type name and registers them with a cache. Classes in
 * this assembly declare periods through attributes derived from CacheBaseAttribute and,
 * optionally, through a public static method of a given name. The resulting dictionary is then
 * handed to an IBinaryCache entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ToolBox;

namespace ALDATO.EcoSystem
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public abstract class CacheBaseAttribute : Attribute
    {
        /// <summary>
        /// validationDays becomes a TimeSpan; for example 30 gives a period of 30 days.
        /// </summary>
        protected CacheBaseAttribute(string type, int validationDays)
        {
            Type = type;
            ValidationPeriod = TimeSpan.FromDays(validationDays);
        }

        /// <summary>
        /// Leaves Type null and ValidationPeriod zero; such attributes are skipped when periods are
        /// collected.
        /// </summary>
        protected CacheBaseAttribute()
        {
        }

        /// <summary>
        /// Attribute for the type this attribute is defined
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Validation period in days for this item
        /// </summary>
        public TimeSpan ValidationPeriod { get; private set; }
    }

    public static class CacheValidationPeriod
    {
        public static Dictionary<string, TimeSpan> GetCacheValidationPeriods<TCacheAttribute>(string regFuncName) where TCacheAttribute : CacheBaseAttribute
        {
            var types = new Dictionary<string, TimeSpan>();
            var cachedTypes = Toolbox.GetTypesWith<TCacheAttribute>(typeof (CacheValidationPeriod).Assembly, true);
            foreach (var cachedType in cachedTypes)
            {
                // Attributes are read with inheritance, so a subclass also contributes those
                // declared on its base classes.
                var attributes = cachedType.GetCustomAttributes(typeof(TCacheAttribute), true).Cast<TCacheAttribute>();
                foreach (var attribute in attributes)
                {
                    if (!string.IsNullOrWhiteSpace(attribute.Type))
                    {
                        // Assignment by index lets a later entry for the same key replace an
                        // earlier one, so method entries override attribute entries of the same
                        // type.
                        types[attribute.Type] = attribute.ValidationPeriod;
                    }
                }

                // Get cache types defined within a static method
                var regMethod = cachedType.GetMethod(regFuncName, BindingFlags.Static | BindingFlags.Public);
                // The method must be public and static and return exactly this type; it is invoked
                // with no arguments and without an instance.
                if (regMethod != null && regMethod.ReturnType == typeof(IEnumerable<KeyValuePair<string, TimeSpan>>))
                {
                    var periods = regMethod.Invoke(null, null) as IEnumerable<KeyValuePair<string, TimeSpan>>;
                    if (periods != null)
                    {
                        foreach (var period in periods)
                        {
                            types[period.Key] = period.Value;
                        }
                    }
                }
            }
            return types;
        }

        public static void RegisterCacheValidationPeriods<TCacheAttribute>(IBinaryCache cache, string regFuncName) where TCacheAttribute : CacheBaseAttribute
        {
            foreach (var itemAttribute in GetCacheValidationPeriods<TCacheAttribute>(regFuncName))
            {
                // Each collected key and period is registered once, in dictionary order.
                cache.RegisterItemValidation(itemAttribute.Key, itemAttribute.Value);
            }
        }
    }
}
