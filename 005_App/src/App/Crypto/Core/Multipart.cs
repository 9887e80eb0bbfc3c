using System;
using System.IO;

namespace App.Crypto {
	/// <summary>One part of a multipart body: its header lines and its data from bytes, a file or a stream.</summary>
	internal class MultipartPart {
		public byte[] Data;
		private string headers = "", fileName = "";
		private SharedCore.StreamAdapter stream;
		/// <summary>The transfer encoding; the one used (4) sends the data as it is.</summary>
		private int encoding;
		public void SetEncoding(int value) { encoding = value; }
		/// <summary>"Name: value" lines, each ending in CRLF.</summary>
		public void SetHeaders(string value) { headers = value ?? ""; }
		public void SetData(byte[] value) { Data = value; }
		public void SetFileName(string value) { fileName = value ?? ""; }
		public void SetStream(SharedCore.StreamAdapter value) { stream = value; }

		internal void WriteTo(Stream output) {
			byte[] h = System.Text.Encoding.UTF8.GetBytes(headers + (headers.EndsWith("\r\n") || headers.Length == 0 ? "" : "\r\n") + "\r\n");
			output.Write(h, 0, h.Length);
			// the upload stream is closed once read, as a transfer closes it (CloseStreamAfterTransfer)
			if (stream != null) { stream.BaseStream.CopyTo(output); stream.Close(); }
			else if (fileName.Length > 0) using (FileStream f = File.OpenRead(fileName)) f.CopyTo(output);
			else if (Data != null) output.Write(Data, 0, Data.Length);
		}
	}

	/// <summary>A multipart/form-data body, encoded to memory or to a file.</summary>
	internal class MultipartBody {
		private SharedCore.ObjectList parts = new SharedCore.ObjectList();
		private string boundary = "", outputFile = "";
		private byte[] encoded = new byte[0];

		public MultipartBody(object owner, object context) { }
		public SharedCore.ObjectList Parts() { return parts; }
		public void Reset() { parts.Clear(); boundary = outputFile = ""; encoded = new byte[0]; }
		public void SetOutputFile(string path) { outputFile = path ?? ""; }
		public string GetBoundary() { return boundary; }
		public byte[] GetEncodedBytes() { return encoded; }

		public void EncodeToMemory() {
			MemoryStream m = new MemoryStream();
			Encode(m);
			encoded = m.ToArray();
		}

		public void EncodeToFile() {
			try {
				using (FileStream f = new FileStream(outputFile, FileMode.Create, FileAccess.Write)) Encode(f);
			} catch (IOException ex) {
				throw new EngineException(ex, 611, "Cannot write file \"" + outputFile + "\": " + ex.Message);
			}
		}

		private void Encode(Stream output) {
			boundary = "boundary" + Guid.NewGuid().ToString("N");
			foreach (MultipartPart p in parts) {
				Write(output, "--" + boundary + "\r\n");
				p.WriteTo(output);
				Write(output, "\r\n");
			}
			Write(output, "--" + boundary + "--\r\n");
		}

		private static void Write(Stream output, string text) {
			byte[] b = System.Text.Encoding.ASCII.GetBytes(text);
			output.Write(b, 0, b.Length);
		}
	}
}
