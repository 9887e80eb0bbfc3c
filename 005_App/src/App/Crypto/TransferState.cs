/*
 * Holds the text and numeric values that describe one transfer, each exposed through a getter and
 * setter pair with no validation. Text values live in TextBuffer objects owned by the instance:
 * setters overwrite their contents, Reset empties them in place, and Clone gives the copy new
 * buffers. Numeric fields are stored as given, so a negative position or a chunk size of zero is
 * kept as it is. A text field added here must also go into Reset and Clone, or clones would share
 * its buffer.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class TransferState : ICloneable
	{
		private TextBuffer path = new TextBuffer();
		/// <summary>
		/// Nothing in this class ties position to totalBytes, so a position past the end is stored
		/// unchanged.
		/// </summary>
		private long position;
		private TextBuffer name = new TextBuffer();
		private TextBuffer prefix = new TextBuffer();
		private TextBuffer etag = new TextBuffer();
		private TextBuffer owner = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();
		private TextBuffer version = new TextBuffer();
		/// <summary>
		/// retryCount and chunkSize are plain ints with no limits applied here.
		/// </summary>
		private int retryCount;
		private int chunkSize;
		private TextBuffer checksum = new TextBuffer();
		private long totalBytes;
		/// <summary>
		/// A plain long; no unit or range is applied in this class.
		/// </summary>
		private long modifiedTicks;
		private TextBuffer error = new TextBuffer();

		public TransferState()
		{
			Reset();
		}

		/// <summary>
		/// Clears the values but keeps the same TextBuffer objects.
		/// </summary>
		public void Reset()
		{
			// The five numbers return to zero before the nine buffers are emptied. Because the
			// buffer objects are kept, a clone made earlier keeps its own values.
			position = 0;
			retryCount = 0;
			chunkSize = 0;
			totalBytes = 0;
			modifiedTicks = 0;
			path.Clear();
			name.Clear();
			prefix.Clear();
			etag.Clear();
			owner.Clear();
			contentType.Clear();
			version.Clear();
			checksum.Clear();
			error.Clear();
		}

		public System.String GetPath()
		{
			return path.GetValue();
		}
		public void SetPath(System.String value)
		{
			path.SetValue(value);
		}

		public System.String GetName()
		{
			return name.GetValue();
		}
		public void SetName(System.String value)
		{
			name.SetValue(value);
		}

		public System.String GetPrefix()
		{
			return prefix.GetValue();
		}
		public void SetPrefix(System.String value)
		{
			prefix.SetValue(value);
		}

		public System.String GetEtag()
		{
			return etag.GetValue();
		}
		public void SetEtag(System.String value)
		{
			etag.SetValue(value);
		}

		public System.String GetOwner()
		{
			return owner.GetValue();
		}
		public void SetOwner(System.String value)
		{
			owner.SetValue(value);
		}

		public long GetPosition()
		{
			return position;
		}
		public void SetPosition(long value)
		{
			position = value;
		}

		public System.String GetContentType()
		{
			return contentType.GetValue();
		}
		public void SetContentType(System.String value)
		{
			contentType.SetValue(value);
		}

		public System.String GetVersion()
		{
			return version.GetValue();
		}
		public void SetVersion(System.String value)
		{
			version.SetValue(value);
		}

		public int GetRetryCount()
		{
			return retryCount;
		}
		public void SetRetryCount(int value)
		{
			retryCount = value;
		}

		public int GetChunkSize()
		{
			return chunkSize;
		}
		public void SetChunkSize(int value)
		{
			chunkSize = value;
		}

		public System.String GetChecksum()
		{
			return checksum.GetValue();
		}
		public void SetChecksum(System.String value)
		{
			checksum.SetValue(value);
		}

		public System.String GetError()
		{
			return error.GetValue();
		}
		public void SetError(System.String value)
		{
			error.SetValue(value);
		}

		public long GetTotalBytes()
		{
			return totalBytes;
		}
		public void SetTotalBytes(long value)
		{
			totalBytes = value;
		}

		public long GetModifiedTicks()
		{
			return modifiedTicks;
		}
		public void SetModifiedTicks(long value)
		{
			modifiedTicks = value;
		}

		/// <summary>
		/// The text buffers are copied, so the clone does not share them with this instance.
		/// </summary>
		virtual public System.Object Clone()
		{
			// MemberwiseClone carries over the five numeric fields and would leave all nine
			// buffers shared, so each buffer is replaced below.
			TransferState copy = (TransferState) MemberwiseClone();
			copy.path = CopyBuffer(path);
			copy.name = CopyBuffer(name);
			copy.prefix = CopyBuffer(prefix);
			copy.etag = CopyBuffer(etag);
			copy.owner = CopyBuffer(owner);
			copy.contentType = CopyBuffer(contentType);
			copy.version = CopyBuffer(version);
			copy.checksum = CopyBuffer(checksum);
			copy.error = CopyBuffer(error);
			return copy;
		}

		/// <summary>
		/// Makes a new buffer holding the source's text; used only by Clone.
		/// </summary>
		private static TextBuffer CopyBuffer(TextBuffer source)
		{
			TextBuffer copy = new TextBuffer();
			copy.SetValue(source.GetValue());
			return copy;
		}
	}
}
