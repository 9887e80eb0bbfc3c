/*
 * A thread-safe set: items are dictionary keys with an unused value. Add returns false for a
 * duplicate, and Remove returns false for an item that is not there.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace WelvoNor
{
    public class UniqueList<T>
    {
        private System.Collections.Concurrent.ConcurrentDictionary<T, int> dictionary = new ConcurrentDictionary<T, int>();

        public bool Add(T item)
        {
            return dictionary.TryAdd(item, 0);
        }

        public bool Remove(T item)
        {
            int value;
            return dictionary.TryRemove(item, out value);
        }
    }
}
