/*
 * Holds text filters plus kind and mode codes for a listing, and tests entries against three of
 * the filters. Matches uses only the primary, secondary and tertiary filters; the parent, owner
 * and suffix filters, kind and mode are stored here but never read by this class. Reset empties
 * every filter and sets kind and mode to zero, which are KindFile and ModeAny. Clone gives a copy
 * that can be changed on its own.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal class ListingFilter : ICloneable
	{
		private TextBuffer secondaryFilter = new TextBuffer();
		private TextBuffer tertiaryFilter = new TextBuffer();
		/// <summary>
		/// SetKind stores any int without checking it against the Kind constants.
		/// </summary>
		private int kind;
		private TextBuffer parentFilter = new TextBuffer();
		private TextBuffer primaryFilter = new TextBuffer();
		private TextBuffer ownerFilter = new TextBuffer();
		private TextBuffer suffixFilter = new TextBuffer();
		/// <summary>
		/// SetMode likewise accepts any int, not only ModeAny, ModeExact or ModePrefix.
		/// </summary>
		private int mode;
		internal const int KindFile = 0;
		internal const int KindFolder = 1;
		internal const int KindBucket = 2;
		internal const int KindShare = 3;
		internal const int KindDrive = 4;
		internal const int KindContainer = 5;
		internal const int KindBlob = 6;
		internal const int ModeAny = 0;
		internal const int ModeExact = 1;
		internal const int ModePrefix = 2;

		public ListingFilter()
		{
			Reset();
		}

		public void Reset()
		{
			kind = 0;
			mode = 0;
			secondaryFilter.Clear();
			tertiaryFilter.Clear();
			parentFilter.Clear();
			primaryFilter.Clear();
			ownerFilter.Clear();
			suffixFilter.Clear();
		}

		/// <summary>
		/// An empty filter matches anything, and a set filter needs an exact EqualsValue match; all
		/// three must pass. With only primary "a" set, ("a", "x", "y") matches and ("b", "x", "y")
		/// does not.
		/// </summary>
		internal bool Matches(System.String primary, System.String secondary, System.String tertiary)
		{
			if (primaryFilter.GetLength() == 0 || primaryFilter.EqualsValue(primary))
			{
				if (secondaryFilter.GetLength() == 0 || secondaryFilter.EqualsValue(secondary))
				{
					return (tertiaryFilter.GetLength() == 0 || tertiaryFilter.EqualsValue(tertiary));
				}
			}
			return false;
		}

		public System.String GetSecondaryFilter()
		{
			return secondaryFilter.GetValue();
		}
		public void SetSecondaryFilter(System.String value)
		{
			secondaryFilter.SetValue(value);
		}

		public System.String GetTertiaryFilter()
		{
			return tertiaryFilter.GetValue();
		}
		public void SetTertiaryFilter(System.String value)
		{
			tertiaryFilter.SetValue(value);
		}

		public int GetKind()
		{
			return kind;
		}
		public void SetKind(int value)
		{
			kind = value;
		}

		public System.String GetParentFilter()
		{
			return parentFilter.GetValue();
		}
		public void SetParentFilter(System.String value)
		{
			parentFilter.SetValue(value);
		}

		public System.String GetPrimaryFilter()
		{
			return primaryFilter.GetValue();
		}
		public void SetPrimaryFilter(System.String value)
		{
			primaryFilter.SetValue(value);
		}

		public System.String GetOwnerFilter()
		{
			return ownerFilter.GetValue();
		}
		public void SetOwnerFilter(System.String value)
		{
			ownerFilter.SetValue(value);
		}

		public System.String GetSuffixFilter()
		{
			return suffixFilter.GetValue();
		}
		public void SetSuffixFilter(System.String value)
		{
			suffixFilter.SetValue(value);
		}

		public int GetMode()
		{
			return mode;
		}
		public void SetMode(int value)
		{
			mode = value;
		}

		/// <summary>
		/// The copy has its own TextBuffer objects, so changing a filter's text
		/// on one does not change the other.
		/// </summary>
		virtual public System.Object Clone()
		{
			// MemberwiseClone carries over kind and mode and would leave the six buffers shared,
			// so each one is replaced below.
			ListingFilter copy = (ListingFilter) MemberwiseClone();
			copy.secondaryFilter = CopyBuffer(secondaryFilter);
			copy.tertiaryFilter = CopyBuffer(tertiaryFilter);
			copy.parentFilter = CopyBuffer(parentFilter);
			copy.primaryFilter = CopyBuffer(primaryFilter);
			copy.ownerFilter = CopyBuffer(ownerFilter);
			copy.suffixFilter = CopyBuffer(suffixFilter);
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
