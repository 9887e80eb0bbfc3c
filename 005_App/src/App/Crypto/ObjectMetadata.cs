/*
 * Holds descriptive values for one listed item: 21 text values kept in TextBuffer objects owned by
 * the instance, plus version, count, flags, a timestamp and three booleans. Every value has a
 * getter and a setter that stores it as given, with no validation. Reset returns all 28 fields to
 * zero, false or cleared text. Clone produces an independent copy, and CopyFrom overwrites this
 * instance from another one. A field added here has to be added to Reset, Clone and CopyFrom, or
 * it keeps stale values or, for a buffer, is shared between copies.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class ObjectMetadata : ICloneable
	{
		/// <summary>
		/// Scalar fields start at their C# defaults and are set again by Reset. Each text buffer is
		/// created once per instance and afterwards only cleared or refilled; a clone gets new
		/// ones.
		/// </summary>
		private int version;
		private TextBuffer identifier = new TextBuffer();
		private TextBuffer displayName = new TextBuffer();
		private TextBuffer location = new TextBuffer();
		private TextBuffer description = new TextBuffer();
		private TextBuffer kind = new TextBuffer();
		private TextBuffer ownerId = new TextBuffer();
		private TextBuffer ownerName = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();
		private TextBuffer checksum = new TextBuffer();
		private TextBuffer revision = new TextBuffer();
		private TextBuffer hash = new TextBuffer();
		private TextBuffer tag = new TextBuffer();
		private TextBuffer sharing = new TextBuffer();
		private TextBuffer url = new TextBuffer();
		private TextBuffer parent = new TextBuffer();
		private TextBuffer label = new TextBuffer();
		/// <summary>
		/// isFolder is separate from the kind text; setting one does not change the other.
		/// </summary>
		private bool isFolder;
		private TextBuffer category = new TextBuffer();
		private TextBuffer extension = new TextBuffer();
		private bool isDeleted;
		/// <summary>
		/// Stored as a plain long; no unit or range is applied in this class.
		/// </summary>
		private long timestamp;
		private int count;
		private TextBuffer format = new TextBuffer();
		private bool isHidden;
		private TextBuffer encoding = new TextBuffer();
		/// <summary>
		/// Stored as given; no bit of it is interpreted in this class.
		/// </summary>
		private int flags;
		private TextBuffer comment = new TextBuffer();

		public ObjectMetadata()
		{
			Reset();
		}

		/// <summary>
		/// Clears in place rather than allocating: the seven scalars go to zero or false and each
		/// of the 21 buffers is emptied. A clone made earlier has its own buffers, so it keeps its
		/// values.
		/// </summary>
		public void Reset()
		{
			version = 0;
			isFolder = false;
			isDeleted = false;
			timestamp = 0;
			count = 0;
			isHidden = false;
			flags = 0;
			identifier.Clear();
			displayName.Clear();
			location.Clear();
			description.Clear();
			kind.Clear();
			ownerId.Clear();
			ownerName.Clear();
			contentType.Clear();
			checksum.Clear();
			revision.Clear();
			hash.Clear();
			tag.Clear();
			sharing.Clear();
			url.Clear();
			parent.Clear();
			label.Clear();
			category.Clear();
			extension.Clear();
			format.Clear();
			encoding.Clear();
			comment.Clear();
		}

		/// <summary>
		/// Text getters return the current string of their buffer and text setters replace it; the
		/// remaining pairs follow the same pattern, and scalar setters simply assign.
		/// </summary>
		public System.String GetIdentifier()
		{
			return identifier.GetValue();
		}
		public void SetIdentifier(System.String value)
		{
			identifier.SetValue(value);
		}

		public System.String GetDisplayName()
		{
			return displayName.GetValue();
		}
		public void SetDisplayName(System.String value)
		{
			displayName.SetValue(value);
		}

		public System.String GetLocation()
		{
			return location.GetValue();
		}
		public void SetLocation(System.String value)
		{
			location.SetValue(value);
		}

		public System.String GetDescription()
		{
			return description.GetValue();
		}
		public void SetDescription(System.String value)
		{
			description.SetValue(value);
		}

		public System.String GetKind()
		{
			return kind.GetValue();
		}
		public void SetKind(System.String value)
		{
			kind.SetValue(value);
		}

		public System.String GetOwnerId()
		{
			return ownerId.GetValue();
		}
		public void SetOwnerId(System.String value)
		{
			ownerId.SetValue(value);
		}

		public System.String GetOwnerName()
		{
			return ownerName.GetValue();
		}
		public void SetOwnerName(System.String value)
		{
			ownerName.SetValue(value);
		}

		public System.String GetContentType()
		{
			return contentType.GetValue();
		}
		public void SetContentType(System.String value)
		{
			contentType.SetValue(value);
		}

		public System.String GetChecksum()
		{
			return checksum.GetValue();
		}
		public void SetChecksum(System.String value)
		{
			checksum.SetValue(value);
		}

		public System.String GetRevision()
		{
			return revision.GetValue();
		}
		public void SetRevision(System.String value)
		{
			revision.SetValue(value);
		}

		public System.String GetHash()
		{
			return hash.GetValue();
		}
		public void SetHash(System.String value)
		{
			hash.SetValue(value);
		}

		public System.String GetTag()
		{
			return tag.GetValue();
		}
		public void SetTag(System.String value)
		{
			tag.SetValue(value);
		}

		public System.String GetSharing()
		{
			return sharing.GetValue();
		}
		public void SetSharing(System.String value)
		{
			sharing.SetValue(value);
		}

		public System.String GetUrl()
		{
			return url.GetValue();
		}
		public void SetUrl(System.String value)
		{
			url.SetValue(value);
		}

		public System.String GetParent()
		{
			return parent.GetValue();
		}
		public void SetParent(System.String value)
		{
			parent.SetValue(value);
		}

		public System.String GetLabel()
		{
			return label.GetValue();
		}
		public void SetLabel(System.String value)
		{
			label.SetValue(value);
		}

		public int GetVersion()
		{
			return version;
		}
		public void SetVersion(int value)
		{
			version = value;
		}

		public bool GetIsFolder()
		{
			return isFolder;
		}
		public void SetIsFolder(bool value)
		{
			isFolder = value;
		}

		public System.String GetCategory()
		{
			return category.GetValue();
		}
		public void SetCategory(System.String value)
		{
			category.SetValue(value);
		}

		public System.String GetExtension()
		{
			return extension.GetValue();
		}
		public void SetExtension(System.String value)
		{
			extension.SetValue(value);
		}

		public bool GetIsDeleted()
		{
			return isDeleted;
		}
		public void SetIsDeleted(bool value)
		{
			isDeleted = value;
		}

		public long GetTimestamp()
		{
			return timestamp;
		}
		/// <summary>
		/// Any long is accepted, including negative values.
		/// </summary>
		public void SetTimestamp(long value)
		{
			timestamp = value;
		}

		public int GetCount()
		{
			return count;
		}
		/// <summary>
		/// Any int is accepted; count is not tied to any collection in this class.
		/// </summary>
		public void SetCount(int value)
		{
			count = value;
		}

		public System.String GetFormat()
		{
			return format.GetValue();
		}
		public void SetFormat(System.String value)
		{
			format.SetValue(value);
		}

		public bool GetIsHidden()
		{
			return isHidden;
		}
		public void SetIsHidden(bool value)
		{
			isHidden = value;
		}

		public System.String GetEncoding()
		{
			return encoding.GetValue();
		}
		public void SetEncoding(System.String value)
		{
			encoding.SetValue(value);
		}

		public int GetFlags()
		{
			return flags;
		}
		public void SetFlags(int value)
		{
			flags = value;
		}

		public System.String GetComment()
		{
			return comment.GetValue();
		}
		public void SetComment(System.String value)
		{
			comment.SetValue(value);
		}

		/// <summary>
		/// The text buffers are copied, so the clone does not share them with this instance.
		/// </summary>
		virtual public System.Object Clone()
		{
			// MemberwiseClone carries over the seven scalar fields and would leave all 21 buffers
			// shared, so each buffer is then replaced by a copy holding the same text.
			ObjectMetadata copy = (ObjectMetadata) MemberwiseClone();
			copy.identifier = CopyBuffer(identifier);
			copy.displayName = CopyBuffer(displayName);
			copy.location = CopyBuffer(location);
			copy.description = CopyBuffer(description);
			copy.kind = CopyBuffer(kind);
			copy.ownerId = CopyBuffer(ownerId);
			copy.ownerName = CopyBuffer(ownerName);
			copy.contentType = CopyBuffer(contentType);
			copy.checksum = CopyBuffer(checksum);
			copy.revision = CopyBuffer(revision);
			copy.hash = CopyBuffer(hash);
			copy.tag = CopyBuffer(tag);
			copy.sharing = CopyBuffer(sharing);
			copy.url = CopyBuffer(url);
			copy.parent = CopyBuffer(parent);
			copy.label = CopyBuffer(label);
			copy.category = CopyBuffer(category);
			copy.extension = CopyBuffer(extension);
			copy.format = CopyBuffer(format);
			copy.encoding = CopyBuffer(encoding);
			copy.comment = CopyBuffer(comment);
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

		/// <summary>
		/// Copies each value through its getter and setter into this instance's own buffers.
		/// Afterwards the two objects do not share text storage, as with Clone. Every field
		/// must appear here, and a field left out keeps its old value.
		/// </summary>
		public void CopyFrom(ObjectMetadata source)
		{
			// A null source throws NullReferenceException at this first getter. Text values pass
			// across as strings, so later changes to source do not reach this instance.
			SetIdentifier(source.GetIdentifier());
			SetDisplayName(source.GetDisplayName());
			SetLocation(source.GetLocation());
			SetDescription(source.GetDescription());
			SetKind(source.GetKind());
			SetOwnerId(source.GetOwnerId());
			SetOwnerName(source.GetOwnerName());
			SetContentType(source.GetContentType());
			SetChecksum(source.GetChecksum());
			SetRevision(source.GetRevision());
			SetHash(source.GetHash());
			SetTag(source.GetTag());
			SetSharing(source.GetSharing());
			SetUrl(source.GetUrl());
			SetParent(source.GetParent());
			SetLabel(source.GetLabel());
			// Scalar values are assigned directly, so all seven match source afterwards.
			SetVersion(source.GetVersion());
			SetIsFolder(source.GetIsFolder());
			SetCategory(source.GetCategory());
			SetExtension(source.GetExtension());
			SetIsDeleted(source.GetIsDeleted());
			SetTimestamp(source.GetTimestamp());
			SetCount(source.GetCount());
			SetFormat(source.GetFormat());
			SetIsHidden(source.GetIsHidden());
			SetEncoding(source.GetEncoding());
			SetFlags(source.GetFlags());
			SetComment(source.GetComment());
		}
}
}
