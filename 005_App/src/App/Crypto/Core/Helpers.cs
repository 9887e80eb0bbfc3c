using System;
using System.Text;

namespace App.Crypto {
	/// <summary>Turns a stored engine record into its public wrapper (used by the public list types).</summary>
	internal delegate object ObjectWrapper(object o);

	/// <summary>Enumerates an inner list, handing each item through the wrapper.</summary>
	internal class WrappingEnumerator : System.Collections.IEnumerator {
		private System.Collections.IEnumerator inner;
		private ObjectWrapper wrap;
		public WrappingEnumerator(System.Collections.IEnumerator inner, ObjectWrapper wrap) { this.inner = inner; this.wrap = wrap; }
		public object Current { get { object o = inner.Current; return o == null ? null : wrap(o); } }
		public bool MoveNext() { return inner.MoveNext(); }
		public void Reset() { inner.Reset(); }
	}

	/// <summary>Facts about the runtime the engines run on.</summary>
	internal static class Platform {
		/// <summary>The name of the runtime, for messages.</summary>
		public static string GetRuntimeName() { return System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription; }
	}

	/// <summary>A growable byte array with a length.</summary>
	internal class ByteBuffer {
		private byte[] data = new byte[0];
		private int length;

		public int Length() { return length; }
		public int Count() { return length; }
		public byte[] GetBytes() { return ToArray(); }
		public void Clear() { length = 0; }
		public void SetLength(int value) { if (value > data.Length) Array.Resize(ref data, value); length = value; }
		public byte[] GetBuffer() { return data; }
		public byte[] ToArray() { byte[] o = new byte[length]; Array.Copy(data, o, length); return o; }
		public void SetBytes(byte[] value) { Set(value); }
		public void Set(byte[] value) { data = value == null ? new byte[0] : (byte[])value.Clone(); length = data.Length; }
		/// <summary>Copies the first count bytes of value.</summary>
		public void Assign(byte[] value, int count) { SetLength(count); Array.Copy(value, data, count); }
		/// <summary>The bytes from the offset to the end.</summary>
		public byte[] GetFrom(int offset) { byte[] o = new byte[Math.Max(0, length - offset)]; Array.Copy(data, offset, o, 0, o.Length); return o; }
	}

	/// <summary>
	/// One Config() request: "Name" reads the setting, "Name=Value" writes it. A name may carry an
	/// index, as in "XChildName[2]".
	/// </summary>
	internal class ArgumentReader {
		private string name;
		private string value;
		private bool read;
		private int index = -1;

		public ArgumentReader(string request) {
			request = request ?? "";
			int eq = request.IndexOf('=');
			read = eq < 0;
			name = (read ? request : request.Substring(0, eq)).Trim();
			value = read ? "" : request.Substring(eq + 1);
			int open = name.IndexOf('[');
			if (open > 0 && name.EndsWith("]")) {
				int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index);
				name = name.Substring(0, open);
			}
		}

		public string GetName() { return name; }
		public bool IsName(string n) { return string.Equals(name, n, StringComparison.OrdinalIgnoreCase); }
		public bool NameIs(string n) { return IsName(n); }
		public bool Is(string n) { return IsName(n); }
		public bool Matches(string n) { return IsName(n); }

		public bool IsRead() { return read; }
		public bool IsQuery() { return read; }
		public bool IsGet() { return read; }

		public int GetIndex() { return index; }
		public string GetValue() { return value; }
		public string GetString() { return value; }
		public bool GetBool() { string v = value.Trim(); return v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "1" || v.Equals("on", StringComparison.OrdinalIgnoreCase); }
		public bool GetBoolValue() { return GetBool(); }
		public int GetInt() {
			int i;
			if (!int.TryParse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i)) throw new EngineException(202, "Invalid value for " + name + ": " + value);
			return i;
		}
		public int GetIntValue() { return GetInt(); }
		public long GetLong() {
			long l;
			if (!long.TryParse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out l)) throw new EngineException(202, "Invalid value for " + name + ": " + value);
			return l;
		}
	}

	/// <summary>A list of strings.</summary>
	internal class StringList {
		private System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
		public void Add(string s) { items.Add(s); }
		public void Append(string s) { items.Add(s); }
		public int Count() { return items.Count; }
		public void Clear() { items.Clear(); }
		public int Size() { return items.Count; }
		public int GetCount() { return items.Count; }
		public string Get(int i) { return items[i]; }
		public string GetString(int i) { return items[i]; }
		public int GetInt(int i) { return int.Parse(items[i], System.Globalization.CultureInfo.InvariantCulture); }
		public int Find(string s) { return items.IndexOf(s); }
	}

	/// <summary>The local file an engine reads or writes: a path kept as text.</summary>
	internal class LocalFileSpec {
		private StringBuilder path = new StringBuilder();
		public void Clear() { path.Clear(); }
		public void SetPath(string value) { path.Clear().Append(value ?? ""); }
		public string GetPath() { return path.ToString(); }
		public string ToText() { return path.ToString(); }
		public void AppendText(string value) { path.Append(value); }
		public void CopyFrom(LocalFileSpec other) { SetPath(other.GetPath()); }
		public int Length() { return path.Length; }
		public int TextLength() { return path.Length; }
		/// <summary>The size of the file, or -1 when there is no such file.</summary>
		public long Size() { if (path.Length == 0) return -1; System.IO.FileInfo f = new System.IO.FileInfo(path.ToString()); return f.Exists ? f.Length : -1; }
	}

	/// <summary>Byte-array and string conversions used by the engines.</summary>
	internal static class ByteArrayHelper {
		public static string ToText(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		/// <summary>Text for logs: UTF-8 with control characters other than line breaks and tabs shown as '.'.</summary>
		public static string ToDisplayText(byte[] data) {
			char[] c = ToText(data).ToCharArray();
			for (int i = 0; i < c.Length; i++) if (char.IsControl(c[i]) && c[i] != '\r' && c[i] != '\n' && c[i] != '\t') c[i] = '.';
			return new string(c);
		}
		/// <summary>Base64 (url-safe alphabet when urlSafe) as ASCII bytes.</summary>
		public static byte[] Encode(byte[] data, bool urlSafe) {
			string s = Convert.ToBase64String(data ?? new byte[0]);
			if (urlSafe) s = s.Replace('+', '-').Replace('/', '_').TrimEnd('=');
			return Encoding.ASCII.GetBytes(s);
		}
		public static byte[] CopyRange(byte[] data, int offset, int length) { byte[] o = new byte[length]; Array.Copy(data, offset, o, 0, length); return o; }
		/// <summary>A null string as "".</summary>
		public static string EmptyIfNull(string s) { return s ?? ""; }
		/// <summary>The string from the index on.</summary>
		public static string SubstringFrom(string s, int start) { return s.Substring(start); }
		/// <summary>The characters from start up to (not including) end.</summary>
		public static string SubstringRange(string s, int start, int end) { return s.Substring(start, end - start); }
		/// <summary>Text as bytes, one byte a character (Latin-1).</summary>
		public static byte[] GetLatin1Bytes(string s) { return Encoding.Latin1.GetBytes(s ?? ""); }
		/// <summary>Bytes as text, one character a byte (Latin-1).</summary>
		public static string GetLatin1String(byte[] data) { return Encoding.Latin1.GetString(data ?? new byte[0]); }
		/// <summary>Encodes the bytes; kind 8 is hexadecimal (lower case when lowerCase).</summary>
		public static byte[] EncodeBytes(int kind, byte[] data, int offset, int length, bool lowerCase) {
			if (kind != 8) throw new EngineException(202, "Unsupported encoding.");
			string hex = Convert.ToHexString(data, offset, length);
			return Encoding.ASCII.GetBytes(lowerCase ? hex.ToLowerInvariant() : hex);
		}
		/// <summary>Decodes the bytes; kind 8 is hexadecimal.</summary>
		public static byte[] DecodeBytes(int kind, byte[] data) {
			if (kind != 8) throw new EngineException(202, "Unsupported encoding.");
			return Convert.FromHexString(Encoding.ASCII.GetString(data));
		}
		/// <summary>The User-Agent the engines send when none is configured.</summary>
		public static string GetUserAgent() { return "App.Crypto/" + typeof(ByteArrayHelper).Assembly.GetName().Version + " (" + Platform.GetRuntimeName() + ")"; }
		/// <summary>Encodes the UTF-8 of the text; kind 1 is base64.</summary>
		public static string EncodeText(int kind, string s) {
			if (kind != 1) throw new EngineException(202, "Unsupported encoding.");
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
		}
	}
}

namespace SharedCore {
	/// <summary>The engines' object list: an ArrayList with the names the engines call.</summary>
	internal class ObjectList : System.Collections.ArrayList {
		public object ItemAt(int i) { return this[i]; }
		public object Get(int i) { return this[i]; }
		public int Size() { return base.Count; }
		public new int Count() { return base.Count; }
		public void DeleteAt(int i) { RemoveAt(i); }
	}

	internal static class ArrayCopy {
		public static void Copy(Array src, int srcIndex, Array dst, int dstIndex, int length) { Array.Copy(src, srcIndex, dst, dstIndex, length); }
	}
}
