/*
 * Wraps another dictionary enumerator so that keys pass through unchanged while each non-null
 * value is run through a ValueConverter when read. Moving and resetting go to the wrapped
 * enumerator, which alone holds the position.
 */
using System.Collections;
namespace SftpClient
{
    internal sealed class TransformingDictionaryEnumerator2 : IDictionaryEnumerator
    {
        private ValueConverter converter;
        private IDictionaryEnumerator inner = null;
        internal TransformingDictionaryEnumerator2(IDictionaryEnumerator enumerator, ValueConverter valueConverter)
        {
            inner = enumerator;
            converter = valueConverter;
        }
        protected object ConvertValue(
          object value)
        {
            // Null values skip the converter and stay null; other values are converted anew on
            // every read, with no caching.
            return (value == null ? null : converter.Invoke(value));
        }
        public object Current
        {
            get
            {
                // Each read of Current or Entry builds a new entry and runs the converter again.
                return (System.Collections.DictionaryEntry)Entry;
            }
        }
        public object Key
        {
            get
            {
                return inner.Key;
            }
        }
        public object Value
        {
            get
            {
                return ConvertValue(inner.Value);
            }
        }
        public DictionaryEntry Entry
        {
            get
            {
                return new DictionaryEntry(Key, Value);
            }
        }
        public bool MoveNext()
        {
            return inner.MoveNext();
        }
        public void Reset()
        {
            inner.Reset();
        }
    }

}
