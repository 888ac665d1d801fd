/*
 * Dictionary subclass whose AddAndReplace inserts a new key or overwrites the value of an existing
 * key instead of throwing on duplicates.
 */
using System.Collections.Generic;

namespace Com.Valrara.Common.Util
{
    public class ExDictionary<T, Q> : Dictionary<T, Q>
    {
        public void AddAndReplace(T key, Q value)
        {
            if (ContainsKey(key))
            {
                this[key] = value;
            }
            else
            {
                Add(key, value);
            }
        }

    }
}
