/*
 * Keeps reusable disposable objects in a thread-safe bag. GetObject hands out a pooled object, or
 * builds a new one with the supplied factory when the bag is empty. PutObject returns an object to
 * the bag, and RemoveAll disposes whatever is currently pooled.
 */
using System;
using System.Collections.Concurrent;

namespace BRADETO.Shared
{
    public class ObjectPool<T> where T : IDisposable
    {
        public ConcurrentBag<T> _objects;
        private Func<T> _objectGenerator;

        public ObjectPool(Func<T> objectGenerator)
        {
            if (objectGenerator == null) throw new ArgumentNullException("objectGenerator");
            _objects = new ConcurrentBag<T>();
            _objectGenerator = objectGenerator;
        }

        public T GetObject()
        {
            T item;
            // Checked-out objects are not tracked, so RemoveAll reaches only the ones that were
            // put back.
            if (_objects.TryTake(out item)) return item;
            return _objectGenerator.Invoke();
        }

        public void PutObject(T item)
        {
            _objects.Add(item);
        }

        /// <summary>
        /// Disposes pooled items and removes them from the bag.
        /// </summary>
        public void RemoveAll()
        {
            T t;
            while (_objects.TryTake(out t))
            {
                t.Dispose();
            }
        }
    }
}
