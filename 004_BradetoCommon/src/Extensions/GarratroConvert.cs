/*
 * Parses strings into 16-, 32- and 64-bit integers and returns a caller-supplied fallback when
 * parsing fails, so callers get a number without handling errors.
 */
namespace Bradeto.Common.Extensions
{
    public class GarratroConvert
    {
        public static UInt16 ToUInt16(string s, UInt16 iDefault = 0)
        {
            try
            {
                // TryParse returns false for null, blank, non-numeric or out-of-range text, so
                // "70000" for UInt16 or "-1" for UInt32 leaves iDefault as the result.
                if (UInt16.TryParse(s, out var iValue))
                    iDefault = iValue;
            }
            catch (Exception) { }
            return iDefault;
        }

        public static UInt32 ToUInt32(string s, UInt32 iDefault = 0)
        {
            try
            {
                if (UInt32.TryParse(s, out var iValue))
                    iDefault = iValue;
            }
            catch (Exception) { }
            return iDefault;
        }
        public static Int32 ToInt32(string s, Int32 iDefault = 0)
        {
            try
            {
                if (Int32.TryParse(s, out var iValue))
                    iDefault = iValue;
            }
            catch (Exception) { }
            return iDefault;
        }

        public static Int64 ToInt64(string s, Int64 iDefault = 0)
        {
            try
            {
                if (Int64.TryParse(s, out var iValue))
                    iDefault = iValue;
            }
            catch (Exception) { }
            return iDefault;
        }


    }
}
