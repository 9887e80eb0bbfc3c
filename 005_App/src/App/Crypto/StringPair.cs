using System;
namespace App.Crypto
{
    internal class StringPair : ICloneable
    {
        private TextBuffer first = new TextBuffer();
        private TextBuffer second = new TextBuffer();
        public StringPair()
        {
        }
        public StringPair(string firstValue, string secondValue)
        {
            first.Set(firstValue);
            second.Set(secondValue);
        }
        public string GetFirst()
        {
            return first.ToText();
        }
        public void SetFirst(string value)
        {
            first.Set(value);
        }
        public void SetFirstWithCount(string value, int count)
        {
            first.SetFirst(value, count);
        }
        public void ReplaceInFirst(string oldValue, string newValue)
        {
            first.Replace(oldValue, newValue);
        }
        public string GetSecond()
        {
            return second.ToText();
        }
        public void SetSecond(string value)
        {
            second.Set(value);
        }
        public void SetSecondInt(int value)
        {
            // The second text is cleared first so that the number replaces the old text rather
            // than being appended to it.
            second.Clear();
            second.AppendNumber(value);
        }
        public void SetSecondLong(long value)
        {
            second.SetLong(value);
        }
        /// <summary>
        /// The text buffers are copied, so the clone does not share them with this pair.
        /// </summary>
        public virtual object Clone()
        {
            StringPair copy = (StringPair)MemberwiseClone();
            copy.first = new TextBuffer();
            copy.first.Set(first.ToText());
            copy.second = new TextBuffer();
            copy.second.Set(second.ToText());
            return copy;
        }
        internal void AppendToSecond(string value)
        {
            second.Append(value);
        }
        /// <summary>
        /// Pairs are ordered by the first text, and the second text is compared only when the first
        /// texts are equal.
        /// </summary>
        internal int CompareTo(StringPair other, bool useExactCompare)
        {
            return CompareParts(first.ToText(), second.ToText(), other.first.ToText(), other.second.ToText(), useExactCompare);
        }
        internal static int CompareParts(string firstA, string secondA, string firstB, string secondB, bool useExactCompare)
        {
            int result = useExactCompare ? TextBuffer.CompareOrdinal(firstA, firstB) : TextBuffer.CompareIgnoreCase(firstA, firstB);
            if (result == 0)
            {
                if (!useExactCompare)
                {
                    return TextBuffer.CompareIgnoreCase(secondA, secondB);
                }
                return TextBuffer.CompareOrdinal(secondA, secondB);
            }
            return result;
        }
    }

    internal class IntList
    {
        private const int InitialCapacity = 10;
        private int count;
        private int[] items;
        public IntList()
        {
            Reset();
        }
        public void Reset()
        {
            count = 0;
            items = new int[InitialCapacity];
        }
        public int GetCount()
        {
            return count;
        }
        /// <summary>
        /// Only the array length is checked here, so an index between count and capacity returns a
        /// stale or zero value.
        /// </summary>
        public int GetAt(int index)
        {
            return items[index];
        }
        /// <summary>
        /// Copies the whole backing array, so the copy keeps the same capacity as the source.
        /// </summary>
        public void CopyFrom(IntList other)
        {
            items = new int[other.items.Length];
            SharedCore.ArrayCopy.Copy(other.items, 0, items, 0, items.Length);
            count = other.count;
        }
        public void Add(int value)
        {
            if (count == items.Length)
            {
                // Capacity grows by half each time, for example 10, 15, 22. A capacity below 2
                // would not grow.
                int[] grown = new int[items.Length + items.Length / 2];
                SharedCore.ArrayCopy.Copy(items, 0, grown, 0, items.Length);
                items = grown;
            }
            items[count] = value;
            count++;
        }
        public void RemoveAt(int index)
        {
            // An index outside 0..count-1 is ignored silently. Removing the last item only lowers
            // the count, and the old value stays in the array.
            int size = GetCount();
            if (index < 0 || index >= size)
            {
                return;
            }
            if (index < size - 1)
            {
                int next = index + 1;
                int moved = size - next;
                SharedCore.ArrayCopy.Copy(items, next, items, index, moved);
            }
            count--;
        }
    }
}
