/*
 * Copies a generic dictionary into a NameValueCollection, turning keys and values into strings
 * with ToString. A null value is stored as null. Add appends, so keys whose strings compare equal
 * under the collection's default case-insensitive comparer end up as several values under one
 * name.
 */
using System.Collections.Specialized;
using System.Collections.Generic;

namespace ValvaZo.Agent.Domain.Core.Common.Extensions;

public static class DictionaryExtensions
{
    public static NameValueCollection ToNameValueCollection<TKey, TValue>
                (this IDictionary<TKey, TValue> dict)
    {
        NameValueCollection nvc = new NameValueCollection();
        foreach (KeyValuePair<TKey, TValue> kvp in dict)
        {
            string value = null;
            if (kvp.Value != null)
                value = kvp.Value.ToString();

            nvc.Add(kvp.Key.ToString(), value);
        }

        return (nvc);
    }
}
