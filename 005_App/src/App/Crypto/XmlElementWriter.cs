/*
 * Builds XML text by appending to itself, since it is a TextBuffer: start tags, end tags, empty
 * elements and name/value elements, with a CRLF after each closing tag. The many WriteElement,
 * WriteIntElement and WriteLongElement overloads turn TextBuffer or number arguments into strings
 * and funnel into WriteElement(string, string, bool). The escapeNames flag, on by default, decides
 * whether names and values go through AppendEscaped. Every write method returns 0.
 */
using System.Text;

namespace App.Crypto {
    /// <summary>
    /// Provides functionality for writing XML elements.
    /// </summary>
    internal class XmlElementWriter : TextBuffer {

        // tells whether element names and values are escaped
        private bool escapeNames;

        public XmlElementWriter () : base() {
            this.escapeNames = true;
        }

        public void SetEscapeNames (bool escape) {
            this.escapeNames = escape;
        }

        /// <summary>
        /// The tag is always followed by CRLF.
        /// </summary>
        public int WriteStartElement (string name) {
            return this.WriteStartTag(name, true);
        }

        public int WriteStartTag (string name, bool newLine) {

            int result = 0;
            this.Append('<');
            this.Append(name);
            this.Append('>');
            if (newLine) {
                this.Append("\r\n");
            }
            return result;
        }

        public int WriteEndElement (string name) {

            int result = 0;
            this.Append("</");
            // Example: WriteEndElement("Key") appends "</Key>" followed by CRLF.
            if (this.escapeNames) {
                this.AppendEscaped(name);
            }
            else {
                this.Append(name);
            }
            this.Append(">\r\n");
            return result;
        }

        public int WriteEmptyElement (string name) {

            int result = 0;
            this.Append('<');
            if (this.escapeNames) {
                this.AppendEscaped(name);
            }
            else {
                this.Append(name);
            }
            // Produces "<name />" followed by CRLF.
            this.Append(" />\r\n");
            return result;
        }

        public int WriteElement (string name, string value, bool writeEmpty) {

            int result = 0;
            // With writeEmpty false, a null or empty value writes nothing at all, not even the
            // tags; with writeEmpty true the element is written whatever the value is.
            if (!writeEmpty) {
                if (value == null || XmlElementWriter.LengthOf(value) == 0) {
                    // prevents writing ""
                    return 0;
                }
            }

            // Example with escaping on: WriteElement("P", "abc") appends "<P>abc</P>" followed by
            // CRLF.
            this.Append('<');
            if (this.escapeNames) {
                this.AppendEscaped(name);
            }
            else {
                this.Append(name);
            }
            this.Append('>');
            if (this.escapeNames) {
                this.AppendEscaped(value);
            }
            else {
                this.Append(value);
            }
            this.Append("</");
            if (this.escapeNames) {
                this.AppendEscaped(name);
            }
            else {
                this.Append(name);
            }
            this.Append(">\r\n");
            return result;
        }

        public int WriteElement (TextBuffer name, string value, bool writeEmpty) {
            return this.WriteElement(name.GetString(), value, writeEmpty);
        }

        public int WriteElement (TextBuffer name, TextBuffer value, bool writeEmpty) {
            return this.WriteElement(name.GetString(), value.GetString(), writeEmpty);
        }

        public int WriteElement (string name, TextBuffer value, bool writeEmpty) {
            return this.WriteElement(name, value.GetString(), writeEmpty);
        }

        public int WriteIntElement (string name, int value, bool writeEmpty) {
            // The number becomes its decimal text, which is never empty, so 0 is written as
            // "<n>0</n>" even when writeEmpty is false.
            return this.WriteElement(name, string.Concat((object) value) ?? "", writeEmpty);
        }

        public int WriteLongElement (string name, long value, bool writeEmpty) {
            // Gives the same output as WriteLongElement2.
            return this.WriteLongElement2(name, value, writeEmpty);
        }

        public int WriteLongElement (string name, long value) {
            return this.WriteLongElement(name, value, false);
        }

        public int WriteIntElement (TextBuffer name, int value, bool writeEmpty) {
            return this.WriteIntElement(name.GetString(), value, writeEmpty);
        }

        public int WriteElement (string name, string value) {
            return this.WriteElement(name, value, false);
        }

        public int WriteElement (TextBuffer name, string value) {
            return this.WriteElement(name, value, false);
        }

        public int WriteElement (TextBuffer name, TextBuffer value) {
            return this.WriteElement(name, value, false);
        }

        public int WriteElement (string name, TextBuffer value) {
            return this.WriteElement(name, value, false);
        }

        public int WriteIntElement (string name, int value) {
            return this.WriteIntElement(name, value, false);
        }

        public int WriteIntElement (TextBuffer name, int value) {
            return this.WriteIntElement(name, value, false);
        }

        private static int LengthOf (string text) {
            // Null counts as length 0, so WriteElement treats null and an empty string alike.
            if (text == null) {
                return 0;
            }
            return text.Length;
        }

        public int WriteLongElement2 (string name, long value, bool writeEmpty) {
            return this.WriteElement(name, string.Concat((object) value) ?? "", writeEmpty);
        }

        public int WriteLongElement2 (string name, long value) {
            return this.WriteLongElement2(name, value, false);
        }
    }
}
