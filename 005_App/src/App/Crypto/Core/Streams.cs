using System;
using System.IO;

namespace SharedCore {
	/// <summary>The engines' stream: a .NET stream with the calls the engines make on it.</summary>
	internal class StreamAdapter {
		private Stream stream;
		protected StreamAdapter() { }
		internal StreamAdapter(Stream stream) { this.stream = stream; }
		/// <summary>A stream given by a user; null stays null.</summary>
		public static StreamAdapter Wrap(Stream stream) { return stream == null ? null : new StreamAdapter(stream); }
		public virtual Stream BaseStream { get { return stream ?? new AdapterStream(this); } }
		public bool CanSeek() { return stream != null && stream.CanSeek; }
		public void Seek(long position) { stream.Seek(position, SeekOrigin.Begin); }
		public virtual int Read(byte[] data, int offset, int length) { return stream.Read(data, offset, length); }
		public virtual void Flush() { if (stream != null) stream.Flush(); }
		public virtual void WriteByte(int value) { stream.WriteByte((byte) value); }
		public virtual void Write(byte[] data) { Write(data, 0, data.Length); }
		public virtual void Write(byte[] data, int offset, int length) { stream.Write(data, offset, length); }
		public virtual void Close() { if (stream != null) stream.Dispose(); }
		/// <summary>Reads up to the buffer's length; 0 at the end.</summary>
		public int Read(byte[] buffer) { return Read(buffer, 0, buffer.Length); }
		/// <summary>The bytes left to read, or -1 when the stream cannot tell.</summary>
		public long GetBytesLeft() { return stream != null && stream.CanSeek ? stream.Length - stream.Position : -1; }

		/// <summary>A .NET view of an adapter that has no stream of its own (one that transforms what is written).</summary>
		private class AdapterStream : Stream {
			private StreamAdapter a;
			public AdapterStream(StreamAdapter a) { this.a = a; }
			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { a.Write(buffer, offset, count); }
		}
	}

	/// <summary>A file read from the start or from a position.</summary>
	internal class FileDataSource : StreamAdapter {
		public FileDataSource(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
	}

	/// <summary>Bytes read as a stream.</summary>
	internal class BytesInputStream : StreamAdapter {
		public BytesInputStream(byte[] data) : base(new MemoryStream(data ?? new byte[0], false)) { }
	}

	/// <summary>A file by path.</summary>
	internal class FileHandle {
		private FileInfo info;
		public FileHandle(string path) { info = new FileInfo(path); }
		public long Length { get { info.Refresh(); return info.Exists ? info.Length : 0L; } }
		public bool Exists() { info.Refresh(); return info.Exists; }
		public void Delete() { info.Delete(); }
		public string GetFullPath() { return info.FullName; }
		/// <summary>Creates the file empty (or empties it).</summary>
		public void CreateEmpty() { using (File.Create(info.FullName)) { } }
		/// <summary>A new empty file in the folder (the system's temp folder when none is given).</summary>
		public static FileHandle CreateTempFile(string folder) {
			string dir = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
			string path = Path.Combine(dir, Path.GetRandomFileName());
			using (File.Create(path)) { }
			return new FileHandle(path);
		}
	}

	/// <summary>Text to and from bytes in a named character set.</summary>
	internal static class TextEncoding {
		private static System.Text.Encoding Get(string charset) {
			try { return string.IsNullOrEmpty(charset) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(charset); }
			catch (ArgumentException) { return System.Text.Encoding.UTF8; }
		}
		public static string GetString(byte[] data, string charset) { return data == null ? "" : Get(charset).GetString(data); }
		public static byte[] GetBytes(string text, string charset) { return Get(charset).GetBytes(text ?? ""); }
	}
}

namespace App.Crypto {
	/// <summary>The character set the engines use between strings and bytes.</summary>
	internal static class EncodingHelper {
		private static System.Text.Encoding encode = System.Text.Encoding.UTF8, decode = System.Text.Encoding.UTF8;
		public static void SetDefaultEncoding(string name) { encode = System.Text.Encoding.GetEncoding(name); }
		public static void SetDefaultDecoding(string name) { decode = System.Text.Encoding.GetEncoding(name); }
		public static byte[] GetBytes(string s) { return encode.GetBytes(s ?? ""); }
		public static string GetString(byte[] data) { return decode.GetString(data ?? new byte[0]); }
		public static string GetString(byte[] data, int offset, int length) { return decode.GetString(data, offset, length); }
	}

	internal static class ByteMatcher {
		public static bool StartsWith(byte[] data, byte[] prefix) {
			if (data == null || data.Length < prefix.Length) return false;
			for (int i = 0; i < prefix.Length; i++) if (data[i] != prefix[i]) return false;
			return true;
		}
	}

	/// <summary>One header of a response.</summary>
	internal class NamedHeader {
		private string name, value;
		public NamedHeader(string name, string value) { this.name = name; this.value = value; }
		public string GetName() { return name; }
		public string GetValue() { return value; }
		public bool NameEquals(string other) { return string.Equals(name, other, StringComparison.OrdinalIgnoreCase); }
	}

	/// <summary>Splits text at a separator.</summary>
	internal class HeaderReader {
		private string[] parts;
		private int next;
		private bool skipEmpty;
		public HeaderReader(string text, string separator, bool unused) { parts = (text ?? "").Split(new string[] { separator }, StringSplitOptions.None); }
		public void SetSkipEmpty(bool value) { skipEmpty = value; }
		public bool HasNext() {
			while (skipEmpty && next < parts.Length && parts[next].Length == 0) next++;
			return next < parts.Length;
		}
		public string Next() { HasNext(); return parts[next++]; }
	}
}

namespace App.Crypto {
	/// <summary>A date read in one format and written in another (.NET custom format strings).</summary>
	internal class TimestampConverter {
		private DateTime value;
		public TimestampConverter(string text, string format) {
			if (!DateTime.TryParseExact(text, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out value))
				throw new EngineException(202, "The date \"" + text + "\" does not match the format \"" + format + "\".");
		}
		public string Format(string format) { return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture); }
	}
}
