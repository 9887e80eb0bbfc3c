/*
 * Walks every index tuple of an array of any rank like an odometer, with the first dimension
 * changing fastest.
 */
using System;

namespace System.ArrayExtensions
{
    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            // The walk starts at all zeros, which Step never returns, so that position must be
            // handled before the first Step call.
            Position = new int[array.Rank];
        }

        /// <summary>
        /// For a 2x3 array it yields (1,0), (0,1), (1,1), (0,2) and (1,2), then returns false.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
