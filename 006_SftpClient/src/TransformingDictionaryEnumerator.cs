/*
 * Wraps a dictionary enumerator so that keys pass through unchanged, while each value read goes
 * through the transform delegate. Moving and resetting go straight to the wrapped enumerator.
 */
namespace SftpClient

{
    using System;
    using System.Collections;

    internal sealed class TransformingDictionaryEnumerator : IDictionaryEnumerator
    {
        private ValueTransform valueTransform;
        private IDictionaryEnumerator inner = null;

        internal TransformingDictionaryEnumerator(IDictionaryEnumerator enumerator, ValueTransform transform)
        {
            inner = enumerator;
            valueTransform = transform;
        }

        protected Object Transform(Object value)
        {
            // Null values return null without calling the delegate. The transform runs again on
            // every read, because nothing is cached.
            return value == null ? null : 
				valueTransform(value);
        }

        public DictionaryEntry Entry
        {
            // Built from Key and Value, so Entry and Current also carry the transformed value.
            get {return new DictionaryEntry(Key, Value);}
        }

        public Object Key
        {
            get {return inner.Key;}
        }

        public Object Value
        {
            get {return Transform(inner.Value);}
        }

        // pass-through methods
        public bool MoveNext() {return inner.MoveNext();}
        public void Reset() {inner.Reset();}
        public Object Current {get {return ((DictionaryEntry) Entry);}}
    }
}
