using System.Text;

namespace WelvoNor.Utilitiy
{
    public static class EncodingUtils
    {
        /// <summary>
        /// Makes the code-page encodings (OEM and ANSI code pages such as 437 or 1252) available to
        /// Encoding.GetEncoding; .NET registers only the Unicode ones and Latin-1 by default.
        /// </summary>
        public static void RegisterEncoders()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
