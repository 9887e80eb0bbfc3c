using System;
using System.Text;

namespace App.Crypto {
	/// <summary>
	/// Mutable text that the engines also use for raw bytes. Text is kept as characters; bytes set
	/// through SetBytes are kept one character per byte until a text operation reads them, when
	/// they are decoded as UTF-8. ToBytes gives the bytes back unchanged, or the UTF-8 of the text.
	/// Several names stand for the same operation, as the callers use them.
	/// </summary>
	internal class TextBuffer {
		private StringBuilder sb = new StringBuilder();
		private bool binary;

		public TextBuffer() { }
		public TextBuffer(string value) { Set(value); }

		private static readonly Encoding Latin1 = Encoding.Latin1;

		private StringBuilder Text() {
			if (binary) {
				string s = Encoding.UTF8.GetString(Latin1.GetBytes(sb.ToString()));
				sb.Clear().Append(s);
				binary = false;
			}
			return sb;
		}

		private StringBuilder Bin() {
			if (!binary) {
				string s = Latin1.GetString(Encoding.UTF8.GetBytes(sb.ToString()));
				sb.Clear().Append(s);
				binary = true;
			}
			return sb;
		}

		// reading as text
		public string ToText() { return binary ? Encoding.UTF8.GetString(Latin1.GetBytes(sb.ToString())) : sb.ToString(); }
		public string Value() { return ToText(); }
		public string GetValue() { return ToText(); }
		public string AsString() { return ToText(); }
		public override string ToString() { return ToText(); }

		// setting text
		public void Set(string value) { sb.Clear(); binary = false; if (value != null) sb.Append(value); }
		public void Set(TextBuffer value) { CopyFrom(value); }
		public void Assign(string value) { Set(value); }
		public void SetValue(string value) { Set(value); }
		public void AssignText(string value) { Set(value); }
		public void SetFirst(string value, int count) { Set(value == null ? null : value.Substring(0, Math.Min(count, value.Length))); }
		public void SetInt(int value) { Set(value.ToString()); }
		public void SetLong(long value) { Set(value.ToString()); }
		public void CopyFrom(TextBuffer other) { sb.Clear().Append(other.sb.ToString()); binary = other.binary; }

		public void Clear() { sb.Clear(); binary = false; }

		public int Length() { return sb.Length; }
		public int GetLength() { return sb.Length; }

		// bytes
		public byte[] ToBytes() { return binary ? Latin1.GetBytes(sb.ToString()) : Encoding.UTF8.GetBytes(sb.ToString()); }
		public byte[] GetBytes() { return ToBytes(); }
		public void SetBytes(byte[] value) { sb.Clear(); binary = true; if (value != null) sb.Append(Latin1.GetString(value)); }
		public int ByteLength() { return Bin().Length; }
		public int ByteAt(int index) { return Bin()[index]; }
		public void RemoveLeadingBytes(int count) { Bin().Remove(0, Math.Min(count, sb.Length)); }
		public byte[] BytesFrom(int offset) { return Latin1.GetBytes(Bin().ToString(offset, sb.Length - offset)); }
		public void AppendBytes(byte[] data, int length) { Bin().Append(Latin1.GetString(data, 0, length)); }

		/// <summary>The held bytes (or the text's UTF-8) replaced by their base64 text.</summary>
		public void EncodeInPlace() { Set(Convert.ToBase64String(ToBytes())); }

		// appending
		public void Append(string value) { Text().Append(value); }
		public void AppendChar(char value) { Text().Append(value); }
		public void AppendLong(long value) { Text().Append(value); }
		public void AppendNumber(long value) { Text().Append(value); }
		public void AppendEncoded(string value) { Text().Append(Uri.EscapeDataString(value ?? "")); }
		public void AppendUrlEncoded(string value) { AppendEncoded(value); }
		public void TerminateWith(char value) { if (Text().Length == 0 || sb[sb.Length - 1] != value) sb.Append(value); }

		/// <summary>printf-style: %s, %d (and %i, %l) take the next argument, %% is a percent sign.</summary>
		public void Format(string format, params object[] args) { Set(Printf(format, args)); }
		public void AppendFormat(string format, params object[] args) { Append(Printf(format, args)); }

		public static string Printf(string format, object[] args) {
			StringBuilder o = new StringBuilder();
			int next = 0;
			for (int i = 0; i < format.Length; i++) {
				char c = format[i];
				if (c == '%' && i + 1 < format.Length) {
					char f = format[++i];
					if (f == '%') { o.Append('%'); continue; }
					if (f == 's' || f == 'd' || f == 'i' || f == 'l') {
						object a = (args != null && next < args.Length) ? args[next++] : null;
						o.Append(a is TextBuffer ? ((TextBuffer)a).ToText() : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture));
						if (f == 'l' && i + 1 < format.Length && format[i + 1] == 'd') i++;
						continue;
					}
					o.Append('%').Append(f);
					continue;
				}
				o.Append(c);
			}
			return o.ToString();
		}

		// reading parts
		// '\0' past the end, so that an empty id reads as one without a prefix
		public char CharAt(int index) { return index >= 0 && index < Text().Length ? Text()[index] : '\0'; }
		public int IndexOf(char c) { return ToText().IndexOf(c); }
		public int IndexOfChar(char c) { return IndexOf(c); }
		public int LastIndexOf(char c) { return ToText().LastIndexOf(c); }
		public int IndexOfText(string s) { return ToText().IndexOf(s, StringComparison.Ordinal); }
		public int LastIndexOfText(string s) { return ToText().LastIndexOf(s, StringComparison.Ordinal); }
		public string Substring(int start) { return ToText().Substring(start); }
		public string SubstringFrom(int start) { return Substring(start); }
		public bool Contains(string s) { return ToText().Contains(s); }
		public bool ContainsText(string s) { return Contains(s); }
		public bool EndsWith(string s) { return ToText().EndsWith(s, StringComparison.Ordinal); }
		public void Trim() { Set(ToText().Trim()); }
		public bool StartsWith(string s) { return ToText().StartsWith(s, StringComparison.Ordinal); }
		public bool IsEqual(string s) { return ToText() == s; }
		public bool EqualsValue(string s) { return IsEqual(s); }
		public bool EqualsIgnoreCase(string s) { return string.Equals(ToText(), s, StringComparison.OrdinalIgnoreCase); }
		public bool Matches(string s) { return EqualsIgnoreCase(s); }

		public int ToInt32() { return int.Parse(ToText().Trim(), System.Globalization.CultureInfo.InvariantCulture); }
		public long ToInt64() { return long.Parse(ToText().Trim(), System.Globalization.CultureInfo.InvariantCulture); }
		public long ToLong() { return ToInt64(); }

		// editing in place
		/// <summary>Keeps the characters from start up to (not including) end.</summary>
		public void Slice(int start, int end) { string s = ToText(); Set(s.Substring(start, end - start)); }
		public void RemoveStart(int count) { Text().Remove(0, Math.Min(count, sb.Length)); }
		public void RemoveLeading(int count) { RemoveStart(count); }
		public void Replace(string oldValue, string newValue) { Text().Replace(oldValue, newValue ?? ""); }
		public void ToLowerCase() { Set(ToText().ToLowerInvariant()); }
		public void TrimStart() { Set(ToText().TrimStart()); }
		public void TrimEnd() { Set(ToText().TrimEnd()); }

		/// <summary>Ordinal comparison of two texts.</summary>
		public static int CompareOrdinal(string a, string b) { return string.CompareOrdinal(a, b); }
		/// <summary>Comparison of two texts ignoring case.</summary>
		public static int CompareIgnoreCase(string a, string b) { return string.Compare(a, b, StringComparison.OrdinalIgnoreCase); }
	}
}
