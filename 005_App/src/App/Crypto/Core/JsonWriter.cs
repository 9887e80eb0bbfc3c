using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace App.Crypto {
	/// <summary>
	/// One node of a parsed JSON document. Types: 0 object, 1 array, 2 string, 3 number, 4 bool,
	/// 5 null. Members of an object have names; elements of an array have none.
	/// </summary>
	internal class ChildNode {
		internal string Name = "";
		internal int Type;
		internal string Value = "";
		internal string Raw = "";
		internal ChildNode Parent;
		internal List<ChildNode> Children = new List<ChildNode>();

		public string GetName() { return Name; }
		public int GetNodeType() { return Type; }
		/// <summary>A string's value unquoted, the literal of a number, bool or null, the JSON text of an object or array.</summary>
		public string GetText() { return Type <= 1 ? Raw : Value; }
		public string GetValue() { return GetText(); }
		public ChildNode FirstChild() { return Children.Count > 0 ? Children[0] : null; }
		public ChildNode NextSibling() {
			if (Parent == null) return null;
			int i = Parent.Children.IndexOf(this);
			return i + 1 < Parent.Children.Count ? Parent.Children[i + 1] : null;
		}

		internal static ChildNode From(JsonElement e, string name, ChildNode parent) {
			ChildNode n = new ChildNode();
			n.Name = name;
			n.Parent = parent;
			n.Raw = e.GetRawText();
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					n.Type = 0;
					foreach (JsonProperty p in e.EnumerateObject()) n.Children.Add(From(p.Value, p.Name, n));
					break;
				case JsonValueKind.Array:
					n.Type = 1;
					foreach (JsonElement c in e.EnumerateArray()) n.Children.Add(From(c, "", n));
					break;
				case JsonValueKind.String: n.Type = 2; n.Value = e.GetString(); break;
				case JsonValueKind.Number: n.Type = 3; n.Value = n.Raw; break;
				case JsonValueKind.True:
				case JsonValueKind.False: n.Type = 4; n.Value = n.Raw; break;
				default: n.Type = 5; n.Value = "null"; break;
			}
			return n;
		}
	}

	/// <summary>
	/// The engines' JSON: writes a body (StartObject, WriteProperty, ... ToJson) and reads a parsed
	/// response by path. A path is "/json" followed by member names ("/json/error/.tag") and
	/// 1-based element indexes ("/json/entries/[2]"); a path without the leading '/' goes on from
	/// the current position, and ".." goes up one level.
	/// </summary>
	internal class JsonWriter {
		private StringBuilder output = new StringBuilder();
		private Stack<bool> first = new Stack<bool>();
		private bool afterName;
		private string input = "";
		private ChildNode root;
		private ChildNode current;
		private bool rawValues;

		public JsonWriter(object owner, object context) { }

		public void Reset() {
			output.Clear();
			first.Clear();
			afterName = false;
			input = "";
			root = current = null;
			rawValues = false;
		}
		/// <summary>The writer always builds a document tree and writes compact JSON (format 3).</summary>
		public void SetBuildDom(bool value) { }
		public void SetFormat(int format) { }

		// ---- writing ----
		private void Separator() {
			if (afterName) { afterName = false; return; }
			if (first.Count > 0) {
				if (!first.Peek()) output.Append(',');
				first.Pop();
				first.Push(false);
			}
		}
		public void StartObject() { Separator(); output.Append('{'); first.Push(true); }
		public void BeginObject() { StartObject(); }
		public void EndObject() { first.Pop(); output.Append('}'); }
		public void StartArray() { Separator(); output.Append('['); first.Push(true); }
		public void EndArray() { first.Pop(); output.Append(']'); }
		public void WriteName(string name) { Separator(); output.Append(JsonSerializer.Serialize(name ?? "")).Append(':'); afterName = true; }
		public void PutName(string name) { WriteName(name); }
		/// <summary>Types: 2 string, 3 number, 4 bool, 5 null; 0 and 1 take the value as JSON text.</summary>
		public void WriteValue(string value, int valueType) {
			Separator();
			switch (valueType) {
				case 2: output.Append(JsonSerializer.Serialize(value ?? "")); break;
				case 5: output.Append("null"); break;
				default: output.Append(value ?? ""); break;
			}
		}
		public void PutValue(string value, int valueType) { WriteValue(value, valueType); }
		public void WriteProperty(string name, string value, int valueType) { WriteName(name); WriteValue(value, valueType); }
		/// <summary>Text that is already JSON, put in as it is (no separator of its own).</summary>
		public void PutRaw(string text) { output.Append(text); if (first.Count > 0 && (text ?? "").Length > 0) { first.Pop(); first.Push(false); } }
		public string ToJson() { return output.ToString(); }

		// ---- reading ----
		public void SetInput(string text) { input = text ?? ""; }
		public void Load(string text) { SetInput(text); }
		public void Parse() {
			try {
				using (JsonDocument doc = JsonDocument.Parse(input)) {
					root = ChildNode.From(doc.RootElement, "json", null);
				}
			} catch (JsonException ex) {
				throw new EngineException(ex, 1201, "Invalid JSON: " + ex.Message);
			}
			current = root;
		}
		/// <summary>With raw values, GetText gives every node as its JSON text (strings with quotes).</summary>
		public void SetRawValues(bool value) { rawValues = value; }
		public bool GetState() { return rawValues; }
		public void RestoreState(bool state) { rawValues = state; }

		public ChildNode CurrentNode() { return current; }

		private ChildNode Resolve(string path) {
			if (root == null || path == null) return null;
			ChildNode n = current;
			string p = path.Trim();
			if (p.StartsWith("/")) {
				n = null;
				p = p.Substring(1);
			}
			foreach (string seg in p.Split('/')) {
				if (seg.Length == 0) continue;
				if (n == null) {
					if (seg != root.Name) return null;
					n = root;
				} else if (seg == "..") {
					n = n.Parent;
				} else if (seg == ".") {
				} else if (seg.StartsWith("[") && seg.EndsWith("]")) {
					string index = seg.Substring(1, seg.Length - 2);
					int i;
					if (index == "last") i = n.Children.Count;
					else if (!int.TryParse(index, out i)) return null;
					if (i < 0) i = n.Children.Count + 1 + i;
					n = (i >= 1 && i <= n.Children.Count) ? n.Children[i - 1] : null;
				} else {
					ChildNode found = null;
					if (n.Type == 0) foreach (ChildNode c in n.Children) if (c.Name == seg) { found = c; break; }
					n = found;
				}
				if (n == null) return null;
			}
			return n;
		}

		public bool TrySetXPath(string path) {
			ChildNode n = Resolve(path);
			if (n == null) return false;
			current = n;
			return true;
		}
		public bool HasXPath(string path) { return Resolve(path) != null; }
		/// <summary>Moves to the path; when there is no such node the position stays and an error is thrown.</summary>
		public void SetXPath(string path) {
			if (!TrySetXPath(path)) throw new EngineException(1202, "XPath does not exist: " + path);
		}
		public void Select(string path) { SetXPath(path); }

		private ChildNode Current() {
			if (current == null) throw new EngineException(1201, "No JSON document has been parsed.");
			return current;
		}
		public string GetXPath() {
			if (current == null) return "";
			string p = "";
			for (ChildNode n = current; n != null; n = n.Parent) {
				p = "/" + (n.Parent != null && n.Parent.Type == 1 ? "[" + (n.Parent.Children.IndexOf(n) + 1) + "]" : n.Name) + p;
			}
			return p;
		}
		public string GetElement() { return Current().Name; }
		public string GetParent() {
			string p = GetXPath();
			return Current().Parent == null ? "" : p.Substring(0, p.LastIndexOf('/'));
		}
		public string GetText() { ChildNode n = Current(); return rawValues ? n.Raw : n.GetText(); }
		public string GetSubTree() { return Current().Raw; }
		public int GetChildCount() { return current == null ? 0 : current.Children.Count; }
		public SharedCore.ObjectList GetChildren() {
			SharedCore.ObjectList list = new SharedCore.ObjectList();
			if (current != null) list.AddRange(current.Children);
			return list;
		}
	}
}
