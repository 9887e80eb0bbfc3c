/*
 * Extends a transfer session with two JSON writers: bodyWriter assembles request JSON through the
 * Write helpers, while rootWriter parses response JSON and is moved around by path.
 * DeliverResponse clears rootWriter, parses the response text and positions it at "/json". After
 * that, the Get, Read, Is and Exists helpers query whatever node rootWriter is on.
 * ReadConfiguration exposes that node through named settings such as XPath and XText.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal abstract class JsonPathNode : TransferSession
	{
		/// <summary>
		/// Reused for content-type checks and number parsing, so its value is overwritten on each
		/// use.
		/// </summary>
		private TextBuffer scratch = new TextBuffer();
		protected internal JsonWriter bodyWriter;
		protected internal JsonWriter rootWriter;

		public JsonPathNode(System.Object owner, System.Object context) : base(owner, context)
		{
			bodyWriter = new JsonWriter(owner, context);
			rootWriter = new JsonWriter(owner, context);
			ResetState();
		}

		private void ResetState()
		{
			// BeginRoot prepares bodyWriter and BeginWriteBody prepares rootWriter; both run so
			// that neither writer keeps a tree from earlier use.
			BeginRoot();
			BeginWriteBody();
			scratch.Clear();
		}

		public ObjectList GetChildren()
		{
			return rootWriter.GetChildren();
		}
		public int GetChildCount()
		{
			return rootWriter.GetChildCount();
		}
		public System.String GetElement()
		{
			return rootWriter.GetElement();
		}
		public System.String GetParent()
		{
			return rootWriter.GetParent();
		}
		public System.String GetPath()
		{
			return rootWriter.GetXPath();
		}
		public void AppendPath(System.String path)
		{
			rootWriter.SetXPath(path);
		}
		public System.String GetSubTree()
		{
			return rootWriter.GetSubTree();
		}
		public System.String GetText()
		{
			return rootWriter.GetText();
		}

		override public void Reset()
		{
			base.Reset();
			ResetState();
		}

		protected internal override System.String ReadConfiguration(ArgumentReader request)
		{
			// Each recognised name answers reads; only XPath also accepts a write, and writes to
			// the other names fall through to the empty string at the end. Unrecognised names go
			// to the base class.
			if (request.IsName("XChildCount"))
			{
				if (request.IsRead())
				{
					return "" + GetChildCount();
				}
			}
			else if (request.IsName("XChildName"))
			{
				if (request.IsRead())
				{
					// An index outside 0 to count minus 1 gives the empty string: with 3 children,
					// index 3 or -1 returns "".
					int index = request.GetIndex();
					if (index >= 0 && index < GetChildCount())
					{
						return ((ChildNode)GetChildren().ItemAt(index)).GetName();
					}
				}
			}
			else if (request.IsName("XChildXText")) 
			{
				if (request.IsRead()) 
				{
					int index = request.GetIndex();
					if (index >= 0 && index < GetChildCount()) 
					{
						return ((ChildNode)GetChildren().ItemAt(index)).GetText();
					}
				}
			}
			else if (request.IsName("XElement")) 
			{
				if (request.IsRead()) 
				{
					return GetElement();
				}
			}
			else if (request.IsName("XParent")) 
			{
				if (request.IsRead()) 
				{
					return GetParent();
				}
			}
			else if (request.IsName("XPath")) 
			{
				if (request.IsRead()) 
				{
					return GetPath();
				}
				else 
				{
					// A write moves rootWriter to the given path, which later reads then use.
					AppendPath(request.GetValue());
				}
			}
			else if (request.IsName("XSubTree")) 
			{
				if (request.IsRead()) 
				{
					return GetSubTree();
				}
			}
			else if (request.IsName("XText")) 
			{
				if (request.IsRead()) 
				{
					return GetText();
				}
			}
			else 
			{
				return base.ReadConfiguration(request);
			}
			return "";
		}

		protected internal bool IsPredicateMatch()
		{
			// This is a containment check, so a content type with extra parameters around
			// JsonMimeType still matches.
			scratch.SetValue(GetResponseContentType());
			return scratch.ContainsText(JsonMimeType);
		}

		protected internal override void DeliverResponse(TextBuffer response)
		{
			// rootWriter is cleared even for an empty response, so no tree from an earlier
			// response remains.
			BeginWriteBody();
			if (response.GetLength() == 0)
			{
				return ;
			}
			rootWriter.SetInput(response.GetValue());
			rootWriter.Parse();
			rootWriter.SetXPath("/json");
		}

		internal void BeginRoot()
		{
			bodyWriter.Reset();
			bodyWriter.SetBuildDom(true);
			bodyWriter.SetFormat(3);
		}

		/// <summary>
		/// Writes the name only when it is non-empty, then an array with each value written using
		/// valueType.
		/// </summary>
		internal void WriteChildren(System.String name, StringList values, int valueType)
		{
			if (name != null && TextLength(name) > 0)
			{
				bodyWriter.WriteName(name);
			}
			bodyWriter.StartArray();
			for (int i = 0; i < values.GetCount(); i++)
			{
				bodyWriter.WriteValue(values.Get(i), valueType);
			}
			bodyWriter.EndArray();
		}

		internal void WriteChildrenIfAny(System.String name, StringList values, int valueType)
		{
			// A null or empty name or list writes nothing at all, not even an empty array.
			if (name == null || TextLength(name) <= 0 || values == null || values.GetCount() == 0)
			{
				return ;
			}
			WriteChildren(name, values, valueType);
		}

		internal void WriteProperty(System.String name, System.String value)
		{
			bodyWriter.WriteProperty(name, value, 2);
		}

		internal void WriteNonEmpty(System.String name, System.String value, int valueType)
		{
			if (name == null || TextLength(name) <= 0 || value == null || TextLength(value) <= 0)
			{
				return ;
			}
			bodyWriter.WriteProperty(name, value, valueType);
		}

		internal void WriteBool(System.String name, bool value)
		{
			// Booleans are written with type 4 as "true" or "false". WriteInt and WriteLong use
			// type 3 with decimal text, and WriteNull uses type 5 with empty text.
			bodyWriter.WriteProperty(name, (value ? "true" : "false"), 4);
		}

		internal void WriteInt(System.String name, int value)
		{
			bodyWriter.WriteProperty(name, "" + value, 3);
		}

		internal void WriteLong(System.String name, long value)
		{
			bodyWriter.WriteProperty(name, "" + value, 3);
		}

		internal void WriteNull(System.String name)
		{
			bodyWriter.WriteProperty(name, "", 5);
		}

		internal void BeginWriteBody()
		{
			rootWriter.Reset();
			rootWriter.SetBuildDom(true);
			rootWriter.SetFormat(3);
		}

		internal void ReadChildrenInto(StringList target)
		{
			target.Clear();
			// The writer state is restored in finally, so it comes back even when reading a child
			// throws.
			bool savedState = rootWriter.GetState();
			try {
				ObjectList children = GetChildren();
				int count = GetChildCount();
				for (int i = 0; i < count; i++)
				{
					target.Add(((ChildNode)children.ItemAt(i)).GetText());
				}
			}finally {
				rootWriter.RestoreState(savedState);
			}
		}

		internal bool IsTrue()
		{
			// True only when the current node's text compares equal to "true"; IsNull does the
			// same check with "null".
			return CompareText("true", GetText()) == 0;
		}

		internal int ReadInt()
		{
			scratch.SetValue(GetText());
			return scratch.ToInt32();
		}

		internal long ReadLong()
		{
			scratch.SetValue(GetText());
			return scratch.ToInt64();
		}

		internal bool IsNull()
		{
			return CompareText("null", GetText()) == 0;
		}

		internal void AppendSegment(System.String path, System.String segment)
		{
			// Joins without a separator: path "/json" and segment "/id" move the writer to
			// "/json/id".
			AppendPath(path + segment);
		}

		internal void AppendIndex(System.String path, int index)
		{
			AppendIndexed(path, index, "");
		}

		internal void AppendIndexed(System.String path, int index, System.String suffix)
		{
			// Example: path "/json/items", index 2 and suffix "/name" move rootWriter to
			// "/json/items/[2]/name".
			AppendPath(path + "/[" + index + "]" + suffix);
		}

		internal bool HasPath(System.String path)
		{
			return rootWriter.HasXPath(path);
		}

		internal bool TryGetText(System.String path, TextBuffer result)
		{
			return TryGetTextInternal(path, false, result);
		}

		internal bool TryGetTextInternal(System.String path, bool skipNull, TextBuffer result)
		{
			// On success the writer is moved back to this path, so the caller's position is
			// unchanged.
			System.String savedPath = rootWriter.GetXPath();
			if (!ExistsAt(path) || (skipNull && IsNull()))
			{
				return false;
			}
			result.SetValue(rootWriter.GetText());
			rootWriter.SetXPath(savedPath);
			return true;
		}

		internal bool ExistsAt(System.String path)
		{
			// Moves rootWriter to path when that path exists and returns whether it did;
			// TryGetTextInternal relies on that move to read the node.
			return rootWriter.TrySetXPath(path);
		}

		internal bool ExistsAtSuffix(System.String path, System.String suffix)
		{
			return ExistsAt(path + suffix);
		}
	}
}
