/*
 * Implements arbitrary-precision integers as fixed-capacity little-endian arrays of 32-bit words,
 * with a separate sign flag. Every operation is a static method that reads its operands and writes
 * into a result object the caller supplies. Addition, subtraction, multiplication, squaring,
 * shifts and comparisons feed the modular routines. ReduceModulo does bit-by-bit long division,
 * and ModInverse is a binary extended GCD. ModPow combines them: it uses ModInverse to derive the
 * Montgomery constant, converts the base into Montgomery form with Multiply and ReduceModulo, then
 * runs square-and-multiply through MontgomeryMultiply. The shared Zero and One instances serve as
 * the clearing source and the increment addend.
 */
using System;
namespace App.Crypto {
    internal class BigUInt {
        /// <summary>
        /// Keeps the low 32 bits of a long; it widens words before 64-bit sums and products and
        /// extracts the carry after a right shift by 32.
        /// </summary>
        public static long LowWordMask = 4294967295L;
        /// <summary>
        /// Capacity of every Digits array: 768 words, or 24,576 bits. An operation whose result
        /// would not fit throws CryptoFailure with TooLargeMessage.
        /// </summary>
        public static short MaxWords = 768;
        public static string TooLargeMessage = "Number too large";
        public static string DivideByZeroMessage = "Division by zero";
        /// <summary>
        /// Zero.Digits is the all-zero array that SetToOne, Randomize and SetToZero copy from to
        /// clear words, so its contents must stay zero for those methods to clear correctly.
        /// </summary>
        public static BigUInt Zero = new BigUInt(0u);
        public static BigUInt One = new BigUInt(1u);
        /// <summary>
        /// Count of active words starting at Digits[0]; most methods keep it at least 1 and trim
        /// leading zero words through Normalize or their own loops.
        /// </summary>
        public int Length;
        /// <summary>
        /// Digits[0] is the least significant word; the constructor allocates MaxWords entries, so
        /// indexes up to MaxWords - 1 are always addressable.
        /// </summary>
        public uint[] Digits;
        /// <summary>
        /// Sign of the value, while Digits holds only the magnitude. Add, Subtract and Multiply use
        /// it, but IsGreater compares magnitudes only.
        /// </summary>
        public bool IsPositive;
        /// <summary>
        /// The parameterless constructor produces the value one, not zero; ModInverse relies on
        /// this when its uA coefficient starts at 1.
        /// </summary>
        public BigUInt() : this(1u) { }
        public BigUInt(uint value) {
            this.Digits = new uint[(int)MaxWords];
            this.Digits[0] = value;
            this.Length = 1;
            this.IsPositive = true;
        }
        /// <summary>
        /// Restores the value to one and clears every word above index 0.
        /// </summary>
        public void Reset() {
            SetToOne(this);
        }
        public static void SetToOne(BigUInt value) {
            value.Length = 1;
            value.Digits[0] = 1u;
            // Copies zeros over words 1 to MaxWords - 1 so that stale high words cannot reappear
            // if Length later grows.
            System.Array.Copy(Zero.Digits, 1, value.Digits, 1, MaxWords - 1);
            value.IsPositive = true;
        }
        /// <summary>
        /// Fills the low `words` words with random data and zeros the rest. For example, words = 3
        /// gives Length 3, a 96-bit value whose top word may itself be zero, because Length is not
        /// trimmed here.
        /// </summary>
        public static void Randomize(BigUInt value, int words) {
            if (words >= MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            // For each word, the generator and a 4-byte buffer are handed to the helpers, and the
            // buffer's conversion becomes one word.
            System.Security.Cryptography.RandomNumberGenerator rng = CryptoProviderFactory._PbA();
            byte[] buffer = new byte[4];
            for (int i = 0; i < words; i++) {
                CryptoProviderFactory._eoB(rng, buffer);
                value.Digits[i] = (uint)ByteArrayHelper._L(buffer);
            }
            value.Length = words;
            value.IsPositive = true;
            System.Array.Copy(Zero.Digits, 0, value.Digits, value.Length, MaxWords - value.Length);
        }
        /// <summary>
        /// Converts to a BigNumberValue whose _dXc holds the words most-significant first, with the
        /// sign stored in _B1 as 1 or -1. Only Length words are carried over.
        /// </summary>
        public static BigNumberValue ToRaw(BigUInt value) {
            int count = value.Length;
            int[] words = new int[count];
            for (int i = 0; i < count; i++) {
                // Reverses the order: for Length 3, words[0] = Digits[2] and words[2] = Digits[0].
                words[i] = (int)value.Digits[count - 1 - i];
            }
            return new BigNumberValue(new byte[1]) {
                _dXc = words,
                _B1 = value.IsPositive ? 1 : -1
            };
        }
        /// <summary>
        /// The inverse of ToRaw: it reverses _dXc back into little-endian Digits and treats a
        /// negative _B1 as negative. Words above the new Length are not cleared, so result should
        /// not hold stale high words.
        /// </summary>
        public static void FromRaw(BigNumberValue raw, BigUInt result) {
            int count = raw._dXc.Length;
            result.Length = count;
            for (int i = 0; i < count; i++) {
                result.Digits[count - 1 - i] = (uint)raw._dXc[i];
            }
            result.IsPositive = raw._B1 >= 0;
        }
        /// <summary>
        /// Reads the whole array as an unsigned big-endian number.
        /// </summary>
        public static void FromBytes(byte[] data, BigUInt result) {
            FromBytesRange(data, 0, data.Length, result);
        }
        /// <summary>
        /// Parses `count` bytes starting at `offset` as a big-endian unsigned number. Full 4-byte
        /// groups are taken from the end backwards, and any leading 1 to 3 bytes form the top word.
        /// For bytes 01 02 03 04 05, word 0 = 0x02030405, the leftover byte gives word 1 = 0x01,
        /// and Length = 2.
        /// </summary>
        public static void FromBytesRange(byte[] data, int offset, int count, BigUInt result) {
            if (count >> 2 > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            result.Length = count >> 2;
            int remaining = count;
            int position = 0;
            for (; position < result.Length; position++) {
                // The group ending at offset + remaining becomes the next more-significant word,
                // with its first byte in the top 8 bits.
                result.Digits[position] = ((data[offset + remaining - 4] & 255u) << 24) | ((data[offset + remaining - 3] & 255u) << 16) | ((data[offset + remaining - 2] & 255u) << 8) | (data[offset + remaining - 1] & 255u);
                remaining -= 4;
            }
            if (remaining > 0) {
                result.Length++;
                result.Digits[result.Length - 1] = 0u;
                position = 0;
                while (remaining > 0) {
                    // Walks the leftover bytes from last to first, putting each one 8 bits higher
                    // than the previous one.
                    result.Digits[result.Length - 1] = result.Digits[result.Length - 1] | result.Digits[result.Length - 1] | ((data[offset + remaining - 1] & 255u) << position);
                    remaining--;
                    position += 8;
                }
            }
            // Trims leading zero words from input such as 00 00 00 00 00 00 00 07, leaving Length
            // 1, but never goes below one word.
            while (result.Digits[result.Length - 1] == 0u && result.Length > 1) {
                result.Length--;
            }
        }
        /// <summary>
        /// Uses a 1-based bit index: bit 1 is the least significant bit, and bit 33 is bit 0 of
        /// Digits[1]. ReduceModulo and ModPow depend on this numbering.
        /// </summary>
        public static int GetBit(BigUInt value, int bit) {
            return ((int)value.Digits[(bit - 1) >> 5] >> ((bit - 1) & 31)) & 1;
        }
        /// <summary>
        /// Uses a 0-based bit index, unlike GetBit. Setting a bit above the current top word
        /// extends Length to cover it, but clearing a bit never shortens Length.
        /// </summary>
        public static void SetBit(BigUInt value, int bit, bool set) {
            if (value.Length > MaxWords || (bit >> 5) >= MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (set) {
                value.Digits[bit >> 5] = value.Digits[bit >> 5] | (1u << (bit & 31));
            }
            else {
                value.Digits[bit >> 5] = value.Digits[bit >> 5] & ~(1u << (bit & 31));
            }
            if ((bit >> 5) >= value.Length) {
                value.Length = (bit >> 5) + 1;
            }
        }
        public static void Increment(BigUInt value) {
            Add(value, One, value);
        }
        /// <summary>
        /// Doubles the value in place. It needs Length &lt; MaxWords because it writes a spare word
        /// at Digits[Length] to catch the bit carried out of the top.
        /// </summary>
        public static void ShiftLeftOne(BigUInt value) {
            if (value.Length >= MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            value.Digits[value.Length] = 0u;
            for (int i = value.Length; i >= 1; i--) {
                // Runs from the top word downward, so each word's lower neighbour is still
                // unshifted when its top bit is pulled in.
                value.Digits[i] = (value.Digits[i] << 1) | (value.Digits[i - 1] >> 31);
            }
            value.Digits[0] = value.Digits[0] << 1;
            if (value.Digits[value.Length] != 0u) {
                value.Length++;
            }
        }
        /// <summary>
        /// Multiplies by 2^bits in place by moving whole words up bits &gt;&gt; 5 places, then
        /// shifting by the remaining bits &amp; 31. For example, bits = 40 moves words up by 1 and
        /// shifts by 8 bits.
        /// </summary>
        public static void ShiftLeft(BigUInt value, int bits) {
            if (bits == 0) {
                return;
            }
            int wordShift = bits >> 5;
            int bitShift = bits & 31;
            if ((value.Length + wordShift) >= MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            int i;
            // With a whole-word shift, a plain move suffices; the general path would shift by 32 -
            // 0 = 32, which C# masks to 0 for a uint.
            if (bitShift == 0) {
                i = value.Length - 1;
                for (; i >= 0; i--) {
                    value.Digits[i + wordShift] = value.Digits[i];
                }
                i = wordShift - 1;
                for (; i >= 0; i--) {
                    value.Digits[i] = 0u;
                }
                value.Length += wordShift;
                return;
            }
            // Catches the bits pushed out of the old top word into a new word. Length grows by one
            // more only if that word is non-zero.
            value.Digits[value.Length + wordShift] = value.Digits[value.Length - 1] >> (32 - bitShift);
            i = value.Length - 1;
            for (; i >= 1; i--) {
                value.Digits[i + wordShift] = (value.Digits[i] << bitShift) | (value.Digits[i - 1] >> (32 - bitShift));
            }
            value.Digits[wordShift] = value.Digits[0] << bitShift;
            i = wordShift - 1;
            for (; i >= 0; i--) {
                value.Digits[i] = 0u;
            }
            if (value.Digits[value.Length + wordShift] > 0u) {
                value.Length = value.Length + wordShift + 1;
                return;
            }
            value.Length += wordShift;
        }
        /// <summary>
        /// Computes result = value * 2^shift one bit at a time: each bit at index k of a working
        /// copy goes to bit k + shift of result. For example, value = 1 and shift = 33 gives
        /// wordShift 1 and bitShift 1, so bit 0 lands at Digits[1] bit 1, which is 2^33.
        /// </summary>
        public static void ExtractShiftedBits(BigUInt value, int shift, BigUInt result) {
            uint bitIndex, wordIndex;
            int wordShift = shift >> 5;
            int bitShift = shift % 32;
            if ((wordShift + value.Length + 1) > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            int bit, position;
            BigUInt work = new BigUInt();
            CopyFrom(ref work, value);
            bitIndex = 0u;
            // Clears every word the shifted value can reach, because bits are ORed in below.
            for (; bitIndex < wordShift + value.Length + 1; bitIndex++) {
                result.Digits[(int)bitIndex] = 0u;
            }
            bitIndex = 0u;
            while (!IsZero(work)) {
                bit = (int)work.Digits[0] & 1;
                // The +1 here and the -1 at the store cancel; the net word is (k >> 5) +
                // wordShift, moved up by one more when the bit position passes 31.
                wordIndex = (uint)((bitIndex >> 5) + wordShift + 1);
                position = (int)(bitIndex % 32) + bitShift;
                if (position >= 32) {
                    position -= 32;
                    wordIndex++;
                }
                result.Digits[(int)(wordIndex - 1)] = result.Digits[(int)(wordIndex - 1)] | (uint)(bit << position);
                ShiftRightOne(work);
                bitIndex++;
            }
            result.Length = value.Length + wordShift + 1;
            Normalize(result);
        }
        /// <summary>
        /// Halves the value in place, discarding bit 0. It sets Digits[Length] to zero first so the
        /// top word takes a zero bit from above, then drops the top word if it becomes zero.
        /// </summary>
        public static void ShiftRightOne(BigUInt value) {
            if (value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            value.Digits[value.Length] = 0u;
            for (int i = 0; i < value.Length; i++) {
                value.Digits[i] = (value.Digits[i] >> 1) | (value.Digits[i + 1] << 31);
            }
            if ((value.Digits[value.Length - 1] == 0u) && (value.Length > 1)) {
                value.Length--;
            }
        }
        /// <summary>
        /// Shifts right in place. A word shift equal to or larger than Length gives zero.
        /// </summary>
        public static void ShiftRight(BigUInt value, int bits) {
            // For example, bits = 40 on a 3-word value gives wordShift 1 and bitShift 8. Each new
            // word i then takes the low 8 bits of Digits[i + 2] as its top 8 bits, and Length
            // becomes 2, or 1 if the new top word is zero.
            if (bits == 0) {
                return;
            }
            if (value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            int wordShift = bits >> 5;
            int bitShift = bits & 31;
            if (wordShift >= value.Length) {
                value.Length = 1;
                value.Digits[0] = 0u;
                return;
            }
            int i;
            if (bitShift == 0) {
                i = 0;
                for (; i < value.Length - wordShift; i++) {
                    value.Digits[i] = value.Digits[i + wordShift];
                }
                value.Length = value.Length - wordShift;
                return;
            }
            i = 0;
            for (; i < (value.Length - wordShift) - 1; i++) {
                value.Digits[i] = (value.Digits[i + wordShift + 1] << (32 - bitShift)) | (value.Digits[i + wordShift] >> bitShift);
            }
            // The new top word has no higher neighbour, so it only takes the right-shifted old top
            // word. If that is zero, Length shrinks by one more.
            value.Digits[(value.Length - wordShift) - 1] = value.Digits[value.Length - 1] >> bitShift;
            if (value.Digits[(value.Length - wordShift) - 1] == 0u) {
                value.Length = (value.Length - wordShift) - 1;
                return;
            }
            value.Length -= wordShift;
        }
        /// <summary>
        /// Adds a single 32-bit word to the magnitude. The sign of result is left as it was.
        /// </summary>
        public static void AddScalar(BigUInt value, uint addend, BigUInt result) {
            if (value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            result.Length = value.Length;
            if (value.Length == 0) {
                return;
            }
            // Tests whether Digits[0] + addend would pass 2^32 - 1. For example, 0xFFFFFFF0 + 0x20
            // carries, so word 0 wraps to 0x10 and the carry travels through the following
            // 0xFFFFFFFF words until one can absorb it.
            if ((long)(value.Digits[0] & 4294967295ul) > (long)(4294967295ul - (addend & 4294967295ul))) {
                result.Digits[0] = value.Digits[0] + addend;
                int i = 1;
                for (; i < value.Length && value.Digits[i] == 4294967295ul; i++) {
                    result.Digits[i] = 0u;
                }
                if (i < value.Length) {
                    result.Digits[i] = value.Digits[i] + 1u;
                    i++;
                    return;
                }
                // The carry passed every word, so one new top word of 1 is appended, which needs
                // room below MaxWords.
                if (result.Length >= MaxWords) {
                    throw new CryptoFailure(TooLargeMessage);
                }
                result.Digits[i] = 1u;
                result.Length++;
                return;
            }
            result.Digits[0] = value.Digits[0] + addend;
            for (int j = 1; j < value.Length; j++) {
                result.Digits[j] = value.Digits[j];
            }
        }
        /// <summary>
        /// Signed addition. Mixed signs become a magnitude subtraction: one operand's sign flag is
        /// flipped to positive for the call, then restored afterwards unless that operand is result
        /// itself, which already carries the new sign.
        /// </summary>
        public static void Add(BigUInt left, BigUInt right, BigUInt result) {
            if (left.Length > MaxWords || right.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (left.IsPositive && !right.IsPositive) {
                right.IsPositive = true;
                Subtract(left, right, result);
                if (!ReferenceEquals(right, result)) {
                    right.IsPositive = false;
                }
                return;
            }
            if (!left.IsPositive && right.IsPositive) {
                left.IsPositive = true;
                Subtract(right, left, result);
                if (!ReferenceEquals(left, result)) {
                    left.IsPositive = false;
                }
                return;
            }
            BigUInt target = result;
            // AddMagnitudes expects its first operand to be the longer one, so the operands are
            // ordered by Length here.
            if (left.Length < right.Length) {
                AddMagnitudes(right, left, target);
                return;
            }
            AddMagnitudes(left, right, target);
        }
        /// <summary>
        /// Adds magnitudes word by word, assuming left.Length &gt;= right.Length. The result is
        /// negative only when both inputs are negative, which is how Add handles two negatives.
        /// </summary>
        private static void AddMagnitudes(BigUInt left, BigUInt right, BigUInt result) {
            result.IsPositive = true;
            uint[] leftDigits = left.Digits, rightDigits = right.Digits, resultDigits = result.Digits;
            int longLength = left.Length, shortLength = right.Length, i;
            long sum = 0L;
            i = 0;
            for (; i < shortLength; i++) {
                // The 64-bit sum of two words plus the previous carry is at most 2^33 - 1, so sum
                // >> 32 is always 0 or 1.
                sum = (leftDigits[i] & LowWordMask) + (rightDigits[i] & LowWordMask) + (sum >> 32);
                resultDigits[i] = (uint)sum;
            }
            bool carry = (sum >> 32) != 0L;
            for (; i < longLength && carry; i++) {
                // Beyond the shorter operand, the carry just increments words of left until one
                // does not wrap to zero.
                carry = (resultDigits[i] = leftDigits[i] + 1u) == 0u;
            }
            for (; i < longLength; i++) {
                resultDigits[i] = leftDigits[i];
            }
            // A carry out of the top word adds one word, written at index longLength, which must
            // be below MaxWords.
            if (carry) {
                result.Digits[longLength] = 1u;
                result.Length = longLength + 1;
            }
            else {
                result.Length = longLength;
            }
            if (!left.IsPositive && !right.IsPositive) {
                result.IsPositive = false;
            }
        }
        /// <summary>
        /// Signed subtraction. The sign combinations are reduced to magnitude operations: (-a) - b
        /// = -(a + b), a - (-b) = a + b, and (-a) - (-b) = b - a. Operand sign flags are flipped
        /// for the inner call and then restored.
        /// </summary>
        public static void Subtract(BigUInt left, BigUInt right, BigUInt result) {
            if ((!left.IsPositive) && right.IsPositive) {
                left.IsPositive = true;
                Add(left, right, result);
                left.IsPositive = false;
                result.IsPositive = false;
                return;
            }
            if (left.IsPositive && (!right.IsPositive)) {
                right.IsPositive = true;
                Add(left, right, result);
                right.IsPositive = false;
                result.IsPositive = true;
                return;
            }
            if ((!left.IsPositive) && (!right.IsPositive)) {
                left.IsPositive = true;
                right.IsPositive = true;
                // Computes b - a with both flags made positive. An operand that is result itself
                // keeps the sign the inner call gave it.
                Subtract(right, left, result);
                if (!ReferenceEquals(right, result)) {
                    right.IsPositive = false;
                }
                if (!ReferenceEquals(left, result)) {
                    left.IsPositive = false;
                }
                return;
            }
            // With both operands positive, the smaller magnitude is always subtracted from the
            // larger, and a negative sign is set when right was larger. For example, 3 - 5 is
            // computed as 5 - 3 = 2, then marked negative.
            if (IsGreater(right, left)) {
                SubtractMagnitudes(right, left, result);
                result.IsPositive = false;
            }
            else {
                SubtractMagnitudes(left, right, result);
            }
            if (!left.IsPositive && !right.IsPositive) {
                result.IsPositive = !result.IsPositive;
            }
        }
        /// <summary>
        /// Requires |larger| &gt;= |smaller|; equal magnitudes give zero. The result is always
        /// marked positive, and leading zero words are trimmed.
        /// </summary>
        private static void SubtractMagnitudes(BigUInt larger, BigUInt smaller, BigUInt result) {
            if (IsEqual(larger, smaller)) {
                SetToZero(result);
                return;
            }
            int largerLength = larger.Length, smallerLength = smaller.Length;
            uint[] resultDigits = result.Digits, largerDigits = larger.Digits, smallerDigits = smaller.Digits;
            long difference = 0L;
            int i = 0;
            for (; i < smallerLength; i++) {
                // After a borrow, difference is negative, so the arithmetic shift difference >> 32
                // yields -1 and subtracts the borrow from the next word.
                difference = (largerDigits[i] & LowWordMask) - (smallerDigits[i] & LowWordMask) + (difference >> 32);
                resultDigits[i] = (uint)difference;
            }
            for (bool borrow = (difference >> 32) != 0L; i < largerLength && borrow; i++) {
                // A borrow past the shorter operand decrements words of larger until one does not
                // wrap to 0xFFFFFFFF.
                borrow = (resultDigits[i] = largerDigits[i] - 1u) == 4294967295u;
            }
            for (; i < largerLength; i++) {
                resultDigits[i] = largerDigits[i];
            }
            result.Length = largerLength;
            while ((result.Digits[result.Length - 1] == 0u) && (result.Length > 1)) {
                result.Length--;
            }
            result.IsPositive = true;
        }
        /// <summary>
        /// Multiplies the top `count` words of source (indexes Length - count to Length - 1) by
        /// factor, and adds the products into target starting at `offset`. It returns the carry
        /// left over after the last word, which the caller must place itself.
        /// </summary>
        private static uint MultiplyAccumulate(uint[] target, BigUInt source, int offset, int count, uint factor) {
            long multiplier = factor & LowWordMask;
            long carry = 0L;
            long product;
            uint[] sourceDigits = source.Digits;
            int length = source.Length;
            for (int i = length - count; i < length; i++) {
                product = ((sourceDigits[i] & LowWordMask) * multiplier) + (target[offset] & LowWordMask) + carry;
                target[offset++] = (uint)product;
                carry = (product >> 32) & LowWordMask;
            }
            return (uint)carry;
        }
        /// <summary>
        /// Adds a word into target[offset + length] and carries upward through at most `length`
        /// further words. It returns 1 only if a carry is still left after all of them.
        /// </summary>
        private static int AddCarry(uint[] target, int offset, int length, uint addend) {
            offset = length + offset;
            long sum = (target[offset] & LowWordMask) + (addend & LowWordMask);
            target[offset] = (uint)sum;
            if ((sum >> 32) == 0L) {
                return 0;
            }
            while ((length = length - 1) >= 0) {
                offset++;
                target[offset]++;
                if (target[offset] != 0u) {
                    return 0;
                }
            }
            return 1;
        }
        /// <summary>
        /// Shifts left by 1 to 31 bits within the current Length; bits pushed out of the top word
        /// are dropped, so the caller must leave room. Length is not changed.
        /// </summary>
        private static void ShiftLeftInPlace(BigUInt value, int bits) {
            if (value.Length == 0 || bits == 0) {
                return;
            }
            int inverseBits = 32 - bits;
            uint high;
            uint low = value.Digits[value.Length - 1];
            for (int i = value.Length - 1; i >= 1; i--) {
                high = low;
                low = value.Digits[i - 1];
                value.Digits[i] = (high << bits) | (low >> inverseBits);
            }
            value.Digits[0] <<= bits;
        }
        /// <summary>
        /// Squares using a^2 = sum of a_i^2 * 2^(64i) + 2 * sum over i &lt; j of a_i * a_j *
        /// 2^(32(i+j)). Half of the diagonal sum is written first, the cross products are added
        /// once, and the total is doubled. result should be a different object from value, since
        /// result's words are overwritten while value is read.
        /// </summary>
        public static void Square(BigUInt value, ref BigUInt result) {
            int resultLength = value.Length << 1;
            if (resultLength > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            result.Length = resultLength;
            uint[] source = value.Digits, target = result.Digits;
            int lastLow = 0;
            ulong square;
            int targetIndex = resultLength - 1;
            int sourceIndex = value.Length - 1;
            for (; sourceIndex >= 0; sourceIndex--) {
                ulong word = source[sourceIndex] & 4294967295ul;
                square = word * word;
                // Working from the top word down, the square of word i fills words 2i and 2i + 1
                // shifted right one bit. The lowest bit of the next higher square, kept in
                // lastLow, becomes the top bit of word 2i + 1.
                target[targetIndex--] = (uint)((lastLow << 31) | (int)(square >> 33));
                target[targetIndex--] = (uint)(square >> 1);
                lastLow = (int)square;
            }
            targetIndex = 0;
            sourceIndex = 1;
            // Row i multiplies a_i by words i+1 and up, adding at word 2i + 1, since a_i * a_j
            // belongs at word i + j. The leftover carry is added at word Length + i and propagates
            // upward.
            while (targetIndex < value.Length) {
                uint carry = source[targetIndex];
                carry = MultiplyAccumulate(target, value, sourceIndex, value.Length - targetIndex - 1, carry);
                AddCarry(target, sourceIndex - 1, value.Length - targetIndex, carry);
                targetIndex++;
                sourceIndex += 2;
            }
            // Doubling restores the full value. The bit halved away at the bottom equals bit 0 of
            // source[0]^2, which is bit 0 of source[0], so that bit is put back.
            ShiftLeftInPlace(result, 1);
            target[0] |= (uint)(source[0] & 1);
            Normalize(result);
        }
        /// <summary>
        /// Schoolbook multiplication with one row per word of left. result should be distinct from
        /// both inputs, since its words are overwritten while they are read. A zero operand gives
        /// zero without touching result's sign.
        /// </summary>
        public static void Multiply(BigUInt left, BigUInt right, ref BigUInt result) {
            if ((left.Length > MaxWords) || (right.Length > MaxWords)) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (IsZero(left) || IsZero(right)) {
                SetToZero(result);
                return;
            }
            long carry = 0L;
            long product;
            int leftLength = left.Length;
            int rightLength = right.Length;
            uint[] leftDigits = left.Digits;
            uint[] rightDigits = right.Digits;
            uint[] resultDigits = result.Digits;
            int column = 0, position = 0;
            for (; column < rightLength; column++) {
                // The first row writes fresh words instead of accumulating, so result needs no
                // prior clearing in the range it covers.
                product = ((rightDigits[column] & LowWordMask) * (leftDigits[0] & LowWordMask)) + carry;
                resultDigits[position++] = (uint)product;
                carry = (product >> 32) & LowWordMask;
            }
            resultDigits[position++] = (uint)carry;
            for (int row = 1; row < leftLength; row++) {
                carry = 0L;
                position = row;
                column = 0;
                for (; column < rightLength; column++) {
                    // A word product plus an existing word plus a carry is at most (2^32 - 1)^2 +
                    // 2(2^32 - 1) = 2^64 - 1. It fits in 64 bits, and reading the product as a
                    // signed long does not change the low 32 bits or the masked carry.
                    product = ((rightDigits[column] & LowWordMask) * (leftDigits[row] & LowWordMask)) + (resultDigits[position] & LowWordMask) + carry;
                    resultDigits[position++] = (uint)product;
                    carry = (product >> 32) & LowWordMask;
                }
                resultDigits[rightLength + row] = (uint)carry;
            }
            // Length is set to the maximum possible size, leftLength + rightLength words, and
            // Normalize trims it. For example, 1 word times 1 word is 2 words, trimmed to 1 when
            // the product is below 2^32.
            result.Length = leftLength + rightLength;
            if (left.IsPositive ^ right.IsPositive) {
                result.IsPositive = false;
            }
            else {
                result.IsPositive = true;
            }
            Normalize(result);
        }
        /// <summary>
        /// Drops leading zero words, keeping at least one, so the value zero ends with Length 1.
        /// </summary>
        public static void Normalize(BigUInt value) {
            if (value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            int i = value.Length - 1;
            for (; i > 0 && value.Digits[i] == 0u; i--) {
            }
            value.Length = i + 1;
        }
        /// <summary>
        /// The single-slot arrays act as mutable references, so callers exchange which object a
        /// slot holds instead of copying 768 words.
        /// </summary>
        public static void Swap(BigUInt[] first, BigUInt[] second) {
            BigUInt temp = first[0];
            first[0] = second[0];
            second[0] = temp;
        }
        /// <summary>
        /// Length 0 also counts as zero. Otherwise all active words are scanned, so a
        /// non-normalized value with zero high words still tests as zero.
        /// </summary>
        public static bool IsZero(BigUInt value) {
            if ((value.Length < 1) || (value.Length == 1 && value.Digits[0] == 0u)) {
                return true;
            }
            for (int i = 0; i < value.Length; i++) {
                if (value.Digits[i] != 0u) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses a 0-based bit index and returns false for negative indexes; it does not check the
        /// index against Length.
        /// </summary>
        public static bool TestBit(BigUInt value, int bit) {
            if (bit < 0) {
                return false;
            }
            return (((long)value.Digits[bit >> 5]) & (1 << (bit & 31))) != 0L;
        }
        /// <summary>
        /// Compares magnitudes only, ignoring IsPositive. It relies on both values being
        /// normalized, because a longer Length is taken to mean a larger value.
        /// </summary>
        public static bool IsGreater(BigUInt left, BigUInt right) {
            int leftLength = left.Length, rightLength = right.Length;
            if (leftLength == rightLength) {
                int i = leftLength - 1;
                for (; i > 0 && left.Digits[i] == right.Digits[i]; i--) {
                }
                return left.Digits[i] > right.Digits[i];
            }
            return leftLength > rightLength;
        }
        /// <summary>
        /// Values must have the same Length. Opposite signs count as equal only when both values
        /// are zero, so +0 and -0 match.
        /// </summary>
        public static bool IsEqual(BigUInt left, BigUInt right) {
            if (left.Length != right.Length) {
                return false;
            }
            if (left.IsPositive ^ right.IsPositive) {
                if (!IsZero(left) || !IsZero(right)) {
                    return false;
                }
            }
            for (int i = 0; i < left.Length; i++) {
                if (left.Digits[i] != right.Digits[i]) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Looks only at bit 0 of Digits[0], regardless of sign.
        /// </summary>
        public static bool IsEven(BigUInt value) {
            if ((value.Digits[0] & 1u) == 0u) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears all MaxWords words and sets Length to 1, but leaves IsPositive as it was.
        /// </summary>
        public static void SetToZero(BigUInt value) {
            System.Array.Copy(Zero.Digits, 0, value.Digits, 0, (int)MaxWords);
            value.Length = 1;
        }
        /// <summary>
        /// Copies the full capacity, not just Length words, so the target's words above Length
        /// match the source too.
        /// </summary>
        public static void CopyFrom(ref BigUInt target, BigUInt source) {
            System.Array.Copy(source.Digits, 0, target.Digits, 0, (int)MaxWords);
            target.Length = source.Length;
            target.IsPositive = source.IsPositive;
        }
        /// <summary>
        /// Returns the index of the highest set bit plus one: 5 in a single word gives 3, and zero
        /// gives 0. The result is the highest 1-based index GetBit accepts for a non-zero value.
        /// </summary>
        public static int BitLength(BigUInt value) {
            int i = value.Length - 1;
            for (; i > 1 && value.Digits[i] == 0u; i--) {
            }
            uint top = value.Digits[i];
            i <<= 5;
            while (top > 0u) {
                top >>= 1;
                i++;
            }
            return i;
        }
        /// <summary>
        /// Multiplies by 2^(32 * words) by moving each word up `words` places, top word first so
        /// nothing is overwritten before it is moved, then zeroing the vacated low words.
        /// </summary>
        public static void ShiftWordsLeft(BigUInt value, int words) {
            if ((value.Length + words) > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (words == 0) {
                return;
            }
            int i = value.Length - 1;
            for (; i >= 0; i--) {
                value.Digits[words + i] = value.Digits[i];
            }
            i = 0;
            for (; i < words; i++) {
                value.Digits[i] = 0u;
            }
            value.Length += words;
        }
        /// <summary>
        /// Binary long division that keeps only the remainder, which stays below modulus after
        /// every step. Signs are not considered. For 13 (1101) mod 5, the remainder goes 1, 3, 6 -
        /// 5 = 1, then 3.
        /// </summary>
        public static void ReduceModulo(BigUInt value, BigUInt modulus, ref BigUInt remainder) {
            if (value.Length > MaxWords || modulus.Length > MaxWords || modulus.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (IsZero(modulus)) {
                throw new CryptoFailure(DivideByZeroMessage);
            }
            BigUInt temp = new BigUInt();
            SetToZero(remainder);
            // Bits are fed in from the most significant end, using GetBit's 1-based numbering.
            for (int bit = BitLength(value); bit >= 1; bit--) {
                ShiftLeftOne(remainder);
                remainder.Digits[0] = remainder.Digits[0] | (uint)GetBit(value, bit);
                // A single subtraction is enough because doubling a remainder below modulus and
                // adding one bit stays below twice the modulus.
                if (IsGreater(remainder, modulus)) {
                    Subtract(remainder, modulus, temp);
                    CopyFrom(ref remainder, temp);
                }
                else if (IsEqual(remainder, modulus)) {
                    SetToZero(remainder);
                }
            }
        }
        /// <summary>
        /// Multiplies the magnitude by one 32-bit word, appends a final carry word if one is left,
        /// then trims zero words; a factor of 0 gives Length 1. The sign of result is not set.
        /// </summary>
        public static void MultiplyByWord(BigUInt value, uint factor, BigUInt result) {
            if (value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            int i, length = value.Length;
            uint[] source = value.Digits;
            uint[] target = result.Digits;
            long multiplier = factor & LowWordMask;
            long carry = 0L;
            i = 0;
            for (; i < length; i++) {
                long product = ((source[i] & LowWordMask) * multiplier) + carry;
                target[i] = (uint)product;
                carry = (product >> 32) & LowWordMask;
            }
            if (carry != 0L) {
                if (length >= MaxWords) {
                    throw new CryptoFailure(TooLargeMessage);
                }
                target[length] = (uint)carry;
                result.Length = length + 1;
            }
            else {
                result.Length = length;
            }
            i = result.Length - 1;
            for (; i > 0 && target[i] == 0u; i--) {
            }
            result.Length = i + 1;
        }
        /// <summary>
        /// Computes baseValue^exponent mod modulus in Montgomery form with R = 2^(32 *
        /// modulus.Length). It also writes zeros into baseValue's words from its Length up to
        /// modulus.Length.
        /// </summary>
        public static void ModPow(BigUInt baseValue, BigUInt exponent, BigUInt modulus, ref BigUInt result) {
            if (baseValue.Length > MaxWords || exponent.Length > MaxWords || modulus.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (IsZero(modulus)) {
                throw new CryptoFailure(DivideByZeroMessage);
            }
            // Montgomery reduction needs the modulus's low word to be invertible modulo 2^32,
            // which requires an odd modulus. An even modulus returns immediately and leaves result
            // unchanged.
            if (IsEven(modulus)) {
                return;
            }
            BigUInt[] accumulator = new BigUInt[1];
            BigUInt[] scratch = new BigUInt[1];
            BigUInt radix = new BigUInt();
            accumulator[0] = new BigUInt();
            scratch[0] = new BigUInt();
            BigUInt montgomeryBase = new BigUInt();
            // radix is set to 2^32, so ModInverse finds the inverse of the modulus's low word
            // modulo 2^32.
            radix.Length = 2;
            radix.Digits[0] = 0u;
            radix.Digits[1] = 1u;
            accumulator[0].Digits[0] = modulus.Digits[0];
            ModInverse(accumulator[0], radix, ref montgomeryBase, ref scratch[0]);
            // factor = 2^32 - inverse, which is -m0^-1 mod 2^32. It is the per-word constant
            // MontgomeryMultiply uses to zero the low word of each partial sum.
            uint factor = (uint)(4294967295u - scratch[0].Digits[0] + 1u);
            int i, words = modulus.Length;
            // radix is reused as R = 2^(32 * words): a 1 in word `words` with zeros below it.
            radix.Length = words + 1;
            radix.Digits[radix.Length - 1] = 1u;
            i = 0;
            for (; i < words; i++) {
                radix.Digits[i] = 0u;
            }
            i = baseValue.Length;
            for (; i < words; i++) {
                baseValue.Digits[i] = 0u;
            }
            // The base enters Montgomery form as (R mod m) * base mod m. It is then padded with
            // zero words to `words`, because MontgomeryMultiply reads exactly that many words from
            // each input.
            ReduceModulo(radix, modulus, ref accumulator[0]);
            Multiply(accumulator[0], baseValue, ref scratch[0]);
            ReduceModulo(scratch[0], modulus, ref montgomeryBase);
            i = montgomeryBase.Length;
            for (; i < words; i++) {
                montgomeryBase.Digits[i] = 0u;
            }
            montgomeryBase.Length = words;
            CopyFrom(ref accumulator[0], montgomeryBase);
            // The top exponent bit is covered by starting with the base itself; the loop scans the
            // remaining bits down to GetBit index 1. For exponent 5 (101), index 2 (bit 0) squares
            // to b^2, and index 1 (bit 1) squares and multiplies to b^5.
            i = BitLength(exponent) - 1;
            for (; i >= 1; i--) {
                MontgomeryMultiply(accumulator[0], accumulator[0], modulus, factor, words, ref scratch[0]);
                if (GetBit(exponent, i) == 1) {
                    MontgomeryMultiply(scratch[0], montgomeryBase, modulus, factor, words, ref accumulator[0]);
                }
                else {
                    // For a zero bit, the square in scratch becomes the accumulator by swapping
                    // slots, without copying.
                    Swap(accumulator, scratch);
                }
            }
            // Multiplying by plain 1 divides by R once more, taking the value out of Montgomery
            // form into result.
            scratch[0].Length = 1;
            scratch[0].Digits[0] = 1u;
            i = 1;
            for (; i < words; i++) {
                scratch[0].Digits[i] = 0u;
            }
            MontgomeryMultiply(accumulator[0], scratch[0], modulus, factor, words, ref result);
            Normalize(result);
        }
        /// <summary>
        /// Binary extended GCD: it writes gcd(value, modulus) to gcd and, when that gcd is 1, the
        /// inverse of value modulo modulus to inverse. Zero inputs throw DivideByZeroMessage.
        /// </summary>
        public static void ModInverse(BigUInt value, BigUInt modulus, ref BigUInt gcd, ref BigUInt inverse) {
            if (modulus.Length > MaxWords || value.Length > MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (IsZero(modulus) || IsZero(value)) {
                throw new CryptoFailure(DivideByZeroMessage);
            }
            BigUInt x, y, u, v, gcdValue, coefficient;
            BigUInt[] temp, uA, uB, vA, vB, scale;
            x = new BigUInt();
            y = new BigUInt();
            u = new BigUInt();
            v = new BigUInt();
            gcdValue = new BigUInt();
            coefficient = new BigUInt();
            temp = new BigUInt[1];
            uA = new BigUInt[1];
            uB = new BigUInt[1];
            vA = new BigUInt[1];
            vB = new BigUInt[1];
            scale = new BigUInt[1];
            temp[0] = new BigUInt();
            uA[0] = new BigUInt();
            uB[0] = new BigUInt();
            vA[0] = new BigUInt();
            // vB starts as the object named coefficient. Because of the swaps below, the final
            // coefficient may end up in a different object.
            vB[0] = coefficient;
            CopyFrom(ref x, modulus);
            CopyFrom(ref y, value);
            scale[0] = gcdValue;
            scale[0].Length = 1;
            scale[0].Digits[0] = 1u;
            // Factors of two common to both inputs are removed and counted in scale as a power of
            // two, which multiplies into the gcd at the end.
            while (IsEven(x) && IsEven(y)) {
                ShiftRightOne(x);
                ShiftRightOne(y);
                ShiftLeftOne(scale[0]);
            }
            CopyFrom(ref u, x);
            CopyFrom(ref v, y);
            SetToZero(uB[0]);
            SetToZero(vA[0]);
            vB[0].Length = 1;
            vB[0].Digits[0] = 1u;
            // Keeps u = uA*x + uB*y and v = vA*x + vB*y. Halving an even u or v either halves both
            // coefficients or first adds y and x, which leaves the sum unchanged and makes both
            // coefficients even. The loop ends when u reaches zero, leaving the reduced gcd in v.
            do {
                while (IsEven(u)) {
                    ShiftRightOne(u);
                    if (IsEven(uA[0]) && IsEven(uB[0])) {
                        ShiftRightOne(uA[0]);
                        ShiftRightOne(uB[0]);
                    }
                    else {
                        Add(uA[0], y, temp[0]);
                        Swap(uA, temp);
                        ShiftRightOne(uA[0]);
                        Subtract(uB[0], x, temp[0]);
                        Swap(uB, temp);
                        ShiftRightOne(uB[0]);
                    }
                }
                while (IsEven(v)) {
                    ShiftRightOne(v);
                    if (IsEven(vA[0]) && IsEven(vB[0])) {
                        ShiftRightOne(vA[0]);
                        ShiftRightOne(vB[0]);
                        continue;
                    }
                    Add(vA[0], y, temp[0]);
                    Swap(vA, temp);
                    ShiftRightOne(vA[0]);
                    Subtract(vB[0], x, temp[0]);
                    Swap(vB, temp);
                    ShiftRightOne(vB[0]);
                }
                // The larger of u and v loses the smaller one, and its coefficient pair is updated
                // the same way, so the invariants still hold.
                if (IsGreater(u, v) || IsEqual(u, v)) {
                    Subtract(u, v, u);
                    Subtract(uA[0], vA[0], temp[0]);
                    Swap(uA, temp);
                    Subtract(uB[0], vB[0], temp[0]);
                    Swap(uB, temp);
                }
                else {
                    Subtract(v, u, v);
                    Subtract(vA[0], uA[0], temp[0]);
                    Swap(vA, temp);
                    Subtract(vB[0], uB[0], temp[0]);
                    Swap(vB, temp);
                }
            } while (!IsZero(u));
            // The gcd is the power of two removed at the start times the final v.
            Multiply(scale[0], v, ref temp[0]);
            Swap(scale, temp);
            // Swap may have moved the product into another object, so the local is pointed at
            // whichever object now holds it before it is copied out.
            if (!(scale[0] == gcdValue)) {
                gcdValue = scale[0];
            }
            // vB satisfies vB*y ≡ v (mod x), and it can be negative; adding modulus until it is
            // positive gives the inverse in positive form.
            while (!vB[0].IsPositive) {
                Add(vB[0], modulus, temp[0]);
                Swap(temp, vB);
            }
            if (!(coefficient == vB[0])) {
                coefficient = vB[0];
            }
            CopyFrom(ref gcd, gcdValue);
            CopyFrom(ref inverse, coefficient);
        }
        /// <summary>
        /// Computes left * right * R^-1 mod modulus with R = 2^(32 * words), word by word. Both
        /// inputs are expected to have `words` valid words, padded with zeros, and factor must be
        /// -modulus^-1 mod 2^32. result should be a separate object from left and right.
        /// </summary>
        public static void MontgomeryMultiply(BigUInt left, BigUInt right, BigUInt modulus, uint factor, int words, ref BigUInt result) {
            if (left.Length > MaxWords || right.Length > MaxWords || modulus.Length > MaxWords || words >= MaxWords) {
                throw new CryptoFailure(TooLargeMessage);
            }
            if (IsZero(modulus)) {
                throw new CryptoFailure(DivideByZeroMessage);
            }
            uint quotient, carryHigh, carryLow, rightLow, leftWord;
            int i = 0;
            // Words 0 to `words` of result serve as the running accumulator and must start at
            // zero.
            for (; i < words + 1; i++) {
                result.Digits[i] = 0u;
            }
            rightLow = right.Digits[0];
            i = 0;
            for (; i < words; i++) {
                leftWord = left.Digits[i];
                // quotient is chosen with wrapping 32-bit arithmetic, so that adding quotient *
                // modulus makes the low word of result + leftWord * right zero. That lets each
                // round drop one word by storing word j at j - 1.
                quotient = (result.Digits[0] + leftWord * rightLow) * factor;
                carryHigh = 0u;
                carryLow = 0u;
                int j;
                ulong product = (leftWord & 4294967295ul) * (right.Digits[0] & 4294967295ul);
                ulong reduction = (quotient & 4294967295ul) * (modulus.Digits[0] & 4294967295ul);
                // Two carry words are needed because two 64-bit products plus a word and a carry
                // can exceed 64 bits.
                ulong sum = (product & 4294967295ul) + (reduction & 4294967295ul) + (result.Digits[0] & 4294967295ul) + (carryLow & 4294967295ul);
                sum = (sum >> 32) + (product >> 32) + (reduction >> 32) + (carryHigh & 4294967295ul);
                carryLow = (uint)sum;
                carryHigh = (uint)(sum >> 32);
                for (j = 1; j < words; j++) {
                    product = (leftWord & 4294967295ul) * (right.Digits[j] & 4294967295ul);
                    reduction = (quotient & 4294967295ul) * (modulus.Digits[j] & 4294967295ul);
                    sum = (product & 4294967295ul) + (reduction & 4294967295ul) + (result.Digits[j] & 4294967295ul) + (carryLow & 4294967295ul);
                    result.Digits[j - 1] = (uint)sum;
                    sum = (sum >> 32) + (product >> 32) + (reduction >> 32) + (carryHigh & 4294967295ul);
                    carryLow = (uint)sum;
                    carryHigh = (uint)(sum >> 32);
                }
                // The final carries go into the top two accumulator words, at indexes words - 1
                // and words.
                sum = (result.Digits[words] & 4294967295ul) + (carryLow & 4294967295ul);
                result.Digits[words - 1] = (uint)sum;
                sum = (sum >> 32) + (carryHigh & 4294967295ul);
                result.Digits[words] = (uint)sum;
            }
            result.Length = words + 1;
            Normalize(result);
            // The accumulated value is below twice the modulus, so at most one subtraction brings
            // it into range when it exceeds the modulus.
            if (IsGreater(result, modulus)) {
                Subtract(result, modulus, result);
            }
            // Length is fixed back at `words`, keeping the zero-padded width the next
            // MontgomeryMultiply in ModPow expects.
            result.Length = words;
        }
    }
    /// <summary>
    /// Base for byte-array transforms: Transform takes a buffer and a count and returns a new byte
    /// array.
    /// </summary>
    internal abstract class ByteTransform {
        public abstract byte[] Transform(byte[] data, int count);
        protected ByteTransform() { }
    }
}
