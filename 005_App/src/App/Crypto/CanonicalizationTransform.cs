/*
 * Turns a stream of parsed XML events into canonical text and chains such transforms into pipes.
 * CanonicalizationTransform receives events through DispatchEvent, normalizes text, processing
 * instructions, sections, tags and namespace declarations, and writes through EmitOutput. In the
 * exclusive modes (2 and 3) the input is processed twice: the first pass only records which
 * namespaces each element uses, then Finish resets the element counter and runs Process again so
 * the second pass can look those records up by the same element ids. TransformPipe passes each
 * processor's output to the next one through ProcessStage and EndStage, and keeps the last stage's
 * text in outputBuffer. DigestPipe instead hashes the last stage's bytes and stores the base64
 * digest as its output.
 */
using System;
namespace App.Crypto {
		internal class CanonicalizationTransform : FilteredXmlTransform {
		protected internal const int ModeNone = 0;
		protected internal const int ModeEnabled = 1;
		/// <summary>
		/// Canonicalization mode as set by TransformPipe.MethodToMode; values 2 and 3 select the
		/// two-pass exclusive handling.
		/// </summary>
		private int mode;
		/// <summary>
		/// Set after a top-level instruction or event 3 is written, so the next non-empty output
		/// begins on a new line.
		/// </summary>
		private bool pendingNewline;
		private bool hasOutput;
		private bool includeComments;
		private bool normalizeNewlines;
		private bool exclusive;
		/// <summary>
		/// 0 during the namespace-tracking pass of exclusive canonicalization, 1 during the pass
		/// that writes output.
		/// </summary>
		private int pass;
		/// <summary>
		/// Counts start events in the current pass; it is reset to 0 before each pass so ids from
		/// pass 0 match those in pass 1.
		/// </summary>
		private int elementCounter;
		private StringList inclusivePrefixes = new StringList();
		/// <summary>
		/// NamespaceUsage records from the first exclusive pass, one per element id, searched
		/// newest first.
		/// </summary>
		private SharedCore.ObjectList namespaceUsages = new SharedCore.ObjectList();

		public CanonicalizationTransform( object owner,  object state) : base(owner, state) {
			 Initialize();
		}

		public  int GetCanonicalizationMode()
		{
			return mode;
		}
		/// <summary>
		/// Streaming is turned on only for the exclusive modes; TransformPipe may turn it on
		/// afterwards when a cursor exists.
		/// </summary>
		public  void SetCanonicalizationMode( int value)
		{
			 mode = value;
			 SetStreaming(IsExclusiveCanonicalization());
		}
		public  string GetDocumentText()
		{
			return GetFilterList();
		}
		public  void SetInputText( string value)
		{
			 SetFilterItems(value);
		}
		/// <summary>
		/// Uses the shared OutputBuffer, so the returned string is the only lasting copy;
		/// FilterNamespaces removes prefixes from this list once they are rendered.
		/// </summary>
		public  string GetInclusivePrefixList(){
			 JoinTokens(inclusivePrefixes, " ", OutputBuffer);
			return OutputBuffer.GetText();
		}
		/// <summary>
		/// A null or empty value leaves the list empty; otherwise the value is split on single
		/// spaces, for example "a #default" gives two entries.
		/// </summary>
		public  void SetInclusivePrefixList( string value)
		{
			 inclusivePrefixes.Clear();
			if (value  ==  null || TextLength(value)  ==  0) {
				return;
			} 
			 SplitTokens(value, " ", inclusivePrefixes);
		}
		public  bool GetIncludeComments()
		{
			return includeComments;
		}
		public  void SetIncludeComments( bool value)
		{
			 includeComments = value;
		}
		public  bool GetNormalizeNewlines()
		{
			return normalizeNewlines;
		}
		public  void SetNormalizeNewlines( bool value)
		{
			 normalizeNewlines = value;
		}
		public  bool GetExclusive()
		{
			return exclusive;
		}
		public  void SetExclusive( bool value)
		{
			 exclusive = value;
		}
		/// <summary>
		/// Newline normalization is on by default; everything else starts off or at zero.
		/// </summary>
		private  void Initialize(){
			 mode = 0;
			 pendingNewline = false;
			 hasOutput = false;
			 pass = 0;
			 elementCounter = 0;
			 namespaceUsages.Clear();
			 includeComments = false;
			 normalizeNewlines = true;
			 exclusive = false;
		}
		/// <summary>
		/// Builds canonical character data in four steps: CR handling, entity decoding, leading
		/// whitespace removal outside any element, then escaping of any remaining CR. For example
		/// "a\r\nb" becomes "a\nb", and a lone "a\rb" also becomes "a\nb".
		/// </summary>
		private  string NormalizeText( string text){
			int length;
			 TextBuffer buffer = new TextBuffer();
			if (normalizeNewlines) {
				 length = TextLength(text);
				// A CR directly followed by LF is dropped so only the LF survives; any other CR
				// becomes LF.
				for (int i = 0; i < length; i++) {
					char c = text[ i];
					if (c  ==  '\r') {
						if (i + 1 < length && text[ i + 1]  ==  '\n') {
							continue;
						} 
						 c = '\n';
					} 
					 buffer.AppendChar(c);
				}
				 text = buffer.GetText();
			} 
			 // Decoding runs after newline handling, so a CR produced by "&#xD;" or "&#13;" is not
			 // turned into LF and is re-escaped below.
			 TextBuffer decoded = new TextBuffer();
			 DecodeEntities(text, decoded);
			 text = decoded.GetText();
			// With no open element, leading whitespace is removed; text made only of whitespace
			// yields an empty string.
			if (StackDepth()  ==  0) {
				int start = 0;
				 length = TextLength(text);
				 start = 0;
				for (; start < length; start++) {
					if (IsWhitespace(text[ start])) {
						continue;
					} 
					break;
				}
				if (start < length) {
					 text = ByteArrayHelper.SubstringFrom(text, start);
				}
				else {
					return "";
				} 
			} 
			 buffer.Clear();
			 length = TextLength(text);
			for (int i = 0; i < length; i++) {
				char c = text[ i];
				// Any CR still present at this point, from decoding or with normalization off, is
				// written as "&#xD;".
				if (c  ==  '\r') {
					 buffer.Append("&#xD;");
				}
				else {
					 buffer.AppendChar(c);
				} 
			}
			 OutputBuffer.SetText(buffer.GetText());
			return OutputBuffer.GetText();
		}
		/// <summary>
		/// State machine that rewrites a processing instruction: characters before "&lt;" and
		/// before "?" are skipped, whitespace after "&lt;?" is dropped, and each later run of
		/// whitespace becomes one space, or nothing when "?" follows. Trace for "&lt;? pi  a
		/// ?&gt;": the result is "&lt;?pi a?&gt;". State 7, reached after "?&gt;", has no case, so
		/// any trailing characters are dropped.
		/// </summary>
		private  string NormalizeProcessingInstruction( string text){
			 TextBuffer buffer = new TextBuffer();
			int state = 0;
			int length = TextLength(text);
			for (int i = 0; i < length; i++) {
				char c = text[ i];
				switch(state) {
					case 0:
					{
						if (c == '<') {
							 buffer.AppendChar(c);
							 state = 1;
						}
						break;
					}case 1:
					{
						if (c == '?') {
							 buffer.AppendChar(c);
							 state = 2;
						}
						break;
					}case 2:
					{
						// State 2 drops whitespace between "<?" and the target; a "?" here goes
						// straight to the closing check.
						if (!IsWhitespace(c)) {
							 buffer.AppendChar(c);
							if (c == '?') {
								 state = 6;
							}
							else {
								 state = 3;
							} 
						} 
						break;
					}case 3:
					{
						// A line break is kept rather than collapsed; CRLF becomes LF when
						// normalizing or CrLfText otherwise, and the extra i++ consumes the LF.
						if (c == '\r') {
							if (length > i + 1 && text[ i + 1]  ==  '\n') {
								if (normalizeNewlines) {
									 buffer.AppendChar('\n');
								}
								else {
									 buffer.Append(CrLfText);
								} 
								 i++;
							}
							else {
								 buffer.AppendChar((normalizeNewlines) ? '\n' : c);
							} 
							 state = 4;
						}
						else if (c == '\n') {
							 buffer.AppendChar(c);
							 state = 4;
						}
						else if (IsWhitespace(c)) {
							 state = 5;
						}
						else {
							 buffer.AppendChar(c);
						} 
						break;
					}case 4:
					{
						 buffer.AppendChar(c);
						if (c == '?') {
							 state = 6;
						}
						else {
							 state = 3;
						} 
						break;
					}case 6:
					{
						 buffer.AppendChar(c);
						if (c == '>') {
							 state = 7;
						}
						else {
							 state = 3;
						} 
						break;
					}case 5:
					{
						if (!IsWhitespace(c)) {
							if (c == '?') {
								 buffer.AppendChar(c);
								 state = 6;
							}
							else {
								 buffer.AppendChar(' ');
								 buffer.AppendChar(c);
								 state = 3;
							} 
						} 
						break;
					}}
			}
			 OutputBuffer.SetText(buffer.GetText());
			return OutputBuffer.GetText();
		}
		/// <summary>
		/// Builds section output: with a type containing "CDATA" and exclusive off, content is
		/// escaped ("a&lt;b" becomes "a&amp;lt;b"); otherwise rawContent is used unchanged. "&amp;"
		/// is replaced first so the entities added for "&lt;" and "&gt;" are not escaped again.
		/// </summary>
		private  string RenderSection( string type,  string content,  string rawContent){
			 TextBuffer buffer = new TextBuffer();
			 buffer.SetText(content);
			if (ContainsText(type, "CDATA") && !exclusive) {
				 buffer.Replace("&", "&amp;");
				 buffer.Replace("<", "&lt;");
				 buffer.Replace(">", "&gt;");
			}
			else {
				 buffer.SetText(rawContent);
			} 
			 OutputBuffer.SetText(buffer.GetText());
			return OutputBuffer.GetText();
		}
		/// <summary>
		/// Fills four parallel lists for WriteStartTag: namespace declarations and attributes from
		/// the top frame, filtered and sorted, with one value added per name so indices stay
		/// aligned.
		/// </summary>
		private  void CollectAttributes( StringList namespaceNames,  StringList attributeNames,  StringList namespaceValues,  StringList attributeValues){
			 TextBuffer escaped = new TextBuffer();
			 XmlNamespaceContext context = TopFrame();
			 context.CopyPrefixes(namespaceNames);
			 context.CopyAliases(attributeNames);
			 FilterNamespaces(namespaceNames);
			 SortNamespaces(namespaceNames);
			 SortAttributes(attributeNames);
			int i = 0;
			for (; i < namespaceNames.Count(); i++) {
				if (ContainsText(namespaceNames.Get(i), "")) {
					 namespaceValues.Add("");
				}
				else {
					 // The namespace value is read from ancestor scope and escaped into the reused
					 // buffer, which EscapeAttributeValue clears first.
					 EscapeAttributeValue(RenderAncestor(namespaceNames.Get(i), true), escaped);
					 namespaceValues.Add(escaped.GetText());
				} 
			}
			for (int j = 0; j < attributeNames.Count(); j++) {
				 EscapeAttributeValue(RenderCurrent(attributeNames.Get(j)), escaped);
				 attributeValues.Add(escaped.GetText());
			}
		}
		private void WriteEndTag(string name, TextBuffer output)
		{
			 output.Append("</");
			 output.Append(name);
			 output.Append(">");
		}
		/// <summary>
		/// Bubble sort by TextBuffer.Compare on the full declaration names such as "xmlns:b".
		/// </summary>
		private void SortNamespaces(StringList names)
		{
			 TextBuffer left = new TextBuffer();
			 TextBuffer right = new TextBuffer();
			for (int i = 0; i < names.Count() - 1; i++) {
				for (int j = 0; j < names.Count() - i - 1; j++) {
					 left.SetText(names.Get(j));
					 right.SetText(names.Get(j + 1));
					if (TextBuffer.Compare(left.GetText(), right.GetText()) > 0) {
						 names.Set(j, right.GetText());
						 names.Set(j + 1, left.GetText());
					} 
				}
			}
		}
		/// <summary>
		/// Bubble sort that puts unprefixed attributes first, ordered by local name, then prefixed
		/// attributes ordered by the namespace URI bound to their prefix and then by local name.
		/// The two swap tests cannot both apply to one pair, since the second needs both prefixes
		/// non-empty.
		/// </summary>
		private void SortAttributes(StringList names){
			 TextBuffer leftPrefix = new TextBuffer();
			 TextBuffer leftLocal = new TextBuffer();
			 TextBuffer rightPrefix = new TextBuffer();
			 TextBuffer rightLocal = new TextBuffer();
			 TextBuffer left = new TextBuffer();
			 TextBuffer right = new TextBuffer();
			for (int i = 0; i < names.Count() - 1; i++) {
				for (int j = 0; j < names.Count() - i - 1; j++) {
					 left.SetText(names.Get(j));
					 right.SetText(names.Get(j + 1));
					 SplitQualifiedName(left.GetText(), leftPrefix, leftLocal);
					 SplitQualifiedName(right.GetText(), rightPrefix, rightLocal);
					if ((!leftPrefix.IsEqual("") && rightPrefix.IsEqual("")) || (leftPrefix.IsEqual("") && rightPrefix.IsEqual("") && TextBuffer.Compare(leftLocal.GetText(), rightLocal.GetText()) > 0)) {
						 names.Set(j, right.GetText());
						 names.Set(j + 1, left.GetText());
					} 
					if (!leftPrefix.IsEqual("") && !rightPrefix.IsEqual("")) {
						 // Prefixes are replaced by their URIs, looked up as "xmlns:p" in ancestor
						 // scope, so the order follows the namespace rather than the prefix text.
						 leftPrefix.SetText(RenderAncestor(AppendText("xmlns:", leftPrefix.GetText()), true));
						 rightPrefix.SetText(RenderAncestor(AppendText("xmlns:", rightPrefix.GetText()), true));
						if (TextBuffer.Compare(leftPrefix.GetText(), rightPrefix.GetText()) > 0 || (TextBuffer.Compare(leftPrefix.GetText(), rightPrefix.GetText())  ==  0 && TextBuffer.Compare(leftLocal.GetText(), rightLocal.GetText()) > 0)) {
							 names.Set(j, right.GetText());
							 names.Set(j + 1, left.GetText());
						} 
					} 
				}
			}
		}
		/// <summary>
		/// Decodes entities in the value first, then escapes '"' as "&amp;quot;" and characters 0
		/// to 31 or 127 as hex entities; a tab, for example, becomes "&amp;#x9;".
		/// </summary>
		private  void EscapeAttributeValue( string value,  TextBuffer output){
			 TextBuffer source = new TextBuffer();
			 TextBuffer decoded = new TextBuffer();
			 output.Clear();
			 source.SetText(value);
			 DecodeEntities(source.GetText(), decoded);
			 value = decoded.GetText();
			int length = TextLength(value);
			for (int i = 0; i < length; i++) {
				char c = value[ i];
				if (c  ==  '"') {
					 output.Append("&quot;");
				}
				else if (IsControlChar(c)) {
					 AppendHexEntity(output, c);
				}
				else {
					 output.AppendChar(c);
				} 
			}
		}
		/// <summary>
		/// Chooses which namespace declarations the current start tag renders, working in place on
		/// names.
		/// </summary>
		private  void FilterNamespaces( StringList names){
			 XmlNamespaceContext context = TopFrame();
			if (IsExclusiveCanonicalization()) {
				 // Exclusive mode replaces the candidates with the namespaces the first pass
				 // marked as used for this element id; without a record, none are rendered.
				 NamespaceUsage usage = FindUsage(elementCounter);
				if (usage  ==  null) {
					 names.Clear();
				}
				else {
					 usage.CopyUsedNamespaces(names);
				} 
				if (inclusivePrefixes.Count() > 0) {
					 TextBuffer uri = new TextBuffer();
					 TextBuffer name = new TextBuffer();
					 StringList visible = new StringList();
					 CollectNamespaces(visible);
					 StringList matched = new StringList();
					for (int i = 0; i < inclusivePrefixes.Count(); i++) {
						 // "#default" in the inclusive list stands for the default declaration
						 // "xmlns".
						 name.SetText("xmlns:");
						 name.Append(inclusivePrefixes.Get(i));
						 uri.Clear();
						if (name.IsEqual("xmlns:#default")) {
							 name.SetText("xmlns");
						} 
						 context.TryGetPrefixUri(name.GetText(), uri);
						// If the element itself does not bind the prefix but it is visible in
						// scope, its value is taken from an ancestor.
						if (uri.Length() <= 0 && visible.IndexOf(name.GetText()) != -1) {
							 uri.SetText(RenderAncestor(name.GetText(), false));
						} 
						if (uri.Length() > 0) {
							if (names.IndexOf(name.GetText()) < 0) {
								 names.Add(name.GetText());
							} 
							 matched.AddInt(i);
							if (IsExclusiveCanonicalization()) {
								if (usage  !=  null) {
									 usage.MarkNamespaceUsed(name.GetText());
								} 
								 // Other elements' marks for the same name and URI are cleared so
								 // the declaration is not repeated further down, and usages left
								 // empty are dropped.
								 ReleaseNamespace(name.GetText(), uri.GetText());
							} 
						} 
					}
					// Rendered inclusive prefixes are removed from the list, so each is written at
					// most once per run and GetInclusivePrefixList returns only what is left.
					if (matched.Count() > 0) {
						 StringList remaining = new StringList();
						for (int j = 0; j < inclusivePrefixes.Count(); j++) {
							bool found = false;
							int k = 0;
							for (; k < matched.Count(); k++) {
								if (matched.GetInt(k)  ==  j) {
									 found = true;
									break;
								}
							}
							if (!found) {
								 remaining.Add(inclusivePrefixes.Get(j));
							} 
						}
						 inclusivePrefixes.Clear();
						for (int m = 0; m < remaining.Count(); m++) {
							 inclusivePrefixes.Add(remaining.Get(m));
						}
						return;
					} 
				} 
			}
			else {
				 TextBuffer uri;
				// For a frame with the default flag, every in-scope namespace not declared by the
				// frame is added to it and rendered here.
				if (context.IsDefaultFlag()) {
					 StringList inScope = new StringList();
					 CollectNamespaces(inScope);
					int i = 0;
					for (; i < inScope.Count(); i++) {
						 string name = inScope.Get(i);
						 TextBuffer found = new TextBuffer();
						if (!context.TryGetPrefixUri(name, found)) {
							 context.AddPrefix(name, RenderAncestor(name, false));
							 names.Add(name);
						} 
					}
				} 
				 uri = new TextBuffer();
				for (int j = 0; j < names.Count(); j++) {
					 string name = names.Get(j);
					// A name whose URI cannot be found, or that an ancestor already declares with
					// the same URI, is blanked; WriteStartTag skips blank names.
					if (!context.TryGetPrefixUri(name, uri) || IsDeclaredByAncestor(name, uri.GetText())) {
						 names.Set(j, "");
					} 
				}
			} 
		}
		/// <summary>
		/// Decodes one reference starting at index and returns the index just after it, or -1 to
		/// leave the "&amp;" literal. Only "&amp;apos;", "&amp;quot;" and numeric references up to
		/// 255 are decoded; "&amp;#x41;" yields 'A' and returns index+6, while "&amp;amp;",
		/// "&amp;lt;" and "&amp;#x100;" return -1.
		/// </summary>
		private  int DecodeEntity( string text,  int index,  TextBuffer result){
			if (index + 5 < TextLength(text) && TextEquals(Substring(text, index, index + 6), "&apos;")) {
				 result.SetText("'");
				return index + 6;
			}
			else if (index + 5 < TextLength(text) && TextEquals(Substring(text, index, index + 6), "&quot;")) {
				 result.SetText("\"");
				return index + 6;
			}
			else if (index + 3 >= TextLength(text)) {
				return -1;
			}
			else if (TextEquals(Substring(text, index, index + 3), "&#x")) {
				int end = FindIndex(text, ";", index + 3);
				if (end < 0) {
					return -1;
				} 
				int value = 0;
				for (int i = index + 3; i < end; i++) {
					char c = text[ i];
					if (c >= '0' && c <= '9') {
						 value = value * 16 + (c - '0');
					}
					else if (c >= 'a' && c <= 'f') {
						 value = value * 16 + (c - 'a' + 10);
					}
					else if (c >= 'A' && c <= 'F') {
						 value = value * 16 + (c - 'A' + 10);
					}
					else {
						return -1;
					} 
				}
				// Values above 255 are rejected, so only single-byte characters are produced.
				if (value > 255) {
					return -1;
				} 
				 result.Clear();
				 result.AppendChar((char)value);
				return end + 1;
			}
			else if (TextEquals(Substring(text, index, index + 2), "&#")) {
				int end = FindIndex(text, ";", index + 2);
				if (end < 0) {
					return -1;
				} 
				int value = 0;
				for (int i = index + 2; i < end; i++) {
					char c = text[ i];
					if (c >= '0' && c <= '9') {
						 value = value * 10 + (c - '0');
					}
					else {
						return -1;
					} 
				}
				if (value > 255) {
					return -1;
				} 
				 result.Clear();
				 result.AppendChar((char)value);
				return end + 1;
			}
			else {
				return -1;
			} 
		}
		/// <summary>
		/// Copies text to output, replacing each reference DecodeEntity accepts; on a rejected one
		/// the "&amp;" is copied and the search resumes at the next character, so the loop always
		/// moves forward.
		/// </summary>
		private  void DecodeEntities( string text,  TextBuffer output){
			 TextBuffer decoded = new TextBuffer();
			while (true) {
				int start = FindIndex(text, "&", 0);
				if (start < 0) {
					 output.Append(text);
					return;
				} 
				 output.Append(Substring(text, 0, start));
				int next = DecodeEntity(text, start, decoded);
				if (next < 0) {
					 output.Append("&");
					 text = TrimFrom(text, start + 1);
				}
				else {
					 output.Append(decoded.GetText());
					 text = TrimFrom(text, next);
				} 
			}
		}
		/// <summary>
		/// Writes the low byte of c as an uppercase hex reference without leading zeros: 13 gives
		/// digits "D" and writes "&amp;#xD;".
		/// </summary>
		private  void AppendHexEntity( TextBuffer output, char c){
			 output.Append("&#x");
			 StringList digits = new StringList();
			string[] hexDigits = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
			int value = c & 255;
			while (value > 0) {
				int digit = value % 16;
				 value /= 16;
				 digits.Add(hexDigits[ digit]);
			}
			int i = digits.Count() - 1;
			for (; i >= 0; i--) {
				 output.Append(digits.Get(i));
			}
			 output.Append(";");
		}
		/// <summary>
		/// Namespace declarations go first, skipping blank names, then every attribute, each as
		/// name="value" with values already escaped.
		/// </summary>
		private  void WriteStartTag( string name,  StringList namespaceNames,  StringList attributeNames,  StringList namespaceValues,  StringList attributeValues,  TextBuffer output){
			 output.Append("<");
			 output.Append(name);
			for (int i = 0; i < namespaceNames.Count(); i++) {
				if (!TextEquals(namespaceNames.Get(i), "")) {
					 output.Append(" ");
					 output.Append(namespaceNames.Get(i));
					 output.Append("=\"");
					 output.Append(namespaceValues.Get(i));
					 output.Append("\"");
				} 
			}
			for (int j = 0; j < attributeNames.Count(); j++) {
				 output.Append(" ");
				 output.Append(attributeNames.Get(j));
				 output.Append("=\"");
				 output.Append(attributeValues.Get(j));
				 output.Append("\"");
			}
			 output.Append(">");
		}
		private  bool IsControlChar( char c){
			int value = c;
			// Characters 0 to 31 and 127 count as control characters.
			return value  ==  127 || (value >= 0 && value <= 31);
		}
		/// <summary>
		/// Walks from the parent frame upward and returns whether the nearest frame binding name
		/// uses the same URI. The walk stops after a frame with the default flag, checking that
		/// frame too. With no binding found, only an empty URI counts as declared, so xmlns="" is
		/// not repeated at the top.
		/// </summary>
		private  bool IsDeclaredByAncestor( string name,  string uri){
			if (TopFrame().IsDefaultFlag()) {
				return false;
			} 
			 TextBuffer found = new TextBuffer();
			int start = StackDepth() - 2;
			bool stop = false;
			for (int depth = start; depth >= 0; depth--) {
				if (stop) {
					break;
				} 
				 XmlNamespaceContext frame = FrameAt(depth);
				if (frame.IsDefaultFlag()) {
					 stop = true;
				} 
				if (frame.TryGetPrefixUri(name, found)) {
					return found.IsEqual(uri);
				} 
			}
			if (TextLength(uri)  ==  0) {
				return true;
			} 
			return false;
		}
		private  bool IsExclusiveCanonicalization()
		{
			return(mode  ==  3) || (mode  ==  2);
		}
		/// <summary>
		/// Searches newest first, so the latest usage with that element id wins.
		/// </summary>
		private  NamespaceUsage FindUsage( int elementId){
			for (int i = namespaceUsages.Count() - 1; i >= 0; i--) {
				 NamespaceUsage usage = (NamespaceUsage) namespaceUsages.Get(i);
				if (usage.GetXmlElementId()  ==  elementId) {
					return usage;
				} 
			}
			return null;
		}
		/// <summary>
		/// In list order, usages after the first one that marks name lose their mark when they see
		/// name with no URI or with the same URI; then every usage with no marks left is removed.
		/// </summary>
		private  void ReleaseNamespace( string name,  string uri){
			bool found = false;
			for (int i = 0; i < namespaceUsages.Count(); i++) {
				 NamespaceUsage usage = (NamespaceUsage) namespaceUsages.Get(i);
				if (!found) {
					if (usage.IsNamespaceUsed(name)) {
						 found = true;
					} 
				}
				else {
					 TextBuffer current = new TextBuffer();
					 usage.TryGetElementNamespace(name, current);
					if (current.Length() <= 0 || current.IsEqual(uri)) {
						 usage.UnmarkNamespace(name);
					} 
				} 
			}
			for (int j = namespaceUsages.Count() - 1; j >= 0; j--) {
				if (((NamespaceUsage) namespaceUsages.Get(j)).UsedNamespaceCount()  ==  0) {
					 namespaceUsages.RemoveAt(j);
				} 
			}
		}
		private  void RemoveUsage( NamespaceUsage usage){
			for (int i = namespaceUsages.Count() - 1; i >= 0; i--) {
				if (((NamespaceUsage) namespaceUsages.Get(i)  ==  usage)) {
					 namespaceUsages.RemoveAt(i);
					return;
				} 
			}
		}
		/// <summary>
		/// First-pass tracking: a start event creates a usage for the current element id holding
		/// the prefixes its element and attribute names need that no ancestor has already rendered
		/// with the same value, plus declared prefixes named in the inclusive list. An end event
		/// discards the ending element's usage when nothing was marked.
		/// </summary>
		private  void TrackUsage( int eventType){
			if (eventType  ==  1) {
				 StringList prefixes = new StringList();
				 NamespaceUsage created = new NamespaceUsage();
				 namespaceUsages.Add(created);
				 NamespaceUsage usage = (NamespaceUsage) namespaceUsages.Last();
				 XmlNamespaceContext context = TopFrame();
				 context.SetElementId(elementCounter);
				 usage.SetXmlElementId(elementCounter);
				 CollectVisiblePrefixes(context, prefixes);
				for (int i = 0; i < prefixes.Count(); i++) {
					if (!IsRenderedByAncestor(prefixes.Get(i))) {
						 usage.MarkNamespaceUsed(prefixes.Get(i));
					} 
				}
				if (inclusivePrefixes.Count() > 0) {
					 StringList declared = new StringList();
					 context.CopyPrefixes(declared);
					for (int j = 0; j < declared.Count(); j++) {
						 TextBuffer prefix = new TextBuffer();
						 prefix.SetText(declared.Get(j));
						if (prefix.StartsWith("xmlns")) {
							 // "xmlns:p" is reduced to "p" and "xmlns" to an empty string before
							 // the comparison with the inclusive list.
							 prefix.SetText(TrimFrom(prefix.GetText(), 5));
							if (prefix.StartsWith(":")) {
								 prefix.SetText(TrimFrom(prefix.GetText(), 1));
							} 
						} 
						if (inclusivePrefixes.IndexOf(prefix.GetText())  !=  -1) {
							 usage.MarkNamespaceUsed(declared.Get(j));
						} 
					}
				} 
				 usage.CopyTo(context);
			}
			else if (eventType  ==  2) {
				 XmlNamespaceContext frame = TopFrame();
				 NamespaceUsage ending = FindUsage(frame.GetElementId());
				if (ending.UsedNamespaceCount()  ==  0) {
					 RemoveUsage(ending);
				} 
			} 
		}
		/// <summary>
		/// Turns attribute names such as "p:a" into "xmlns:p" and the element name into "xmlns:p"
		/// or, without a prefix, "xmlns"; unprefixed attributes and names whose colon is at
		/// position 0 add nothing.
		/// </summary>
		private  void CollectVisiblePrefixes( XmlNamespaceContext context,  StringList result){
			 TextBuffer prefix = new TextBuffer();
			 TextBuffer name = new TextBuffer();
			 StringList aliases = new StringList();
			 result.Clear();
			int colon = -1;
			 context.CopyAliases(aliases);
			for (int i = 0; i < aliases.Count(); i++) {
				 name.SetText("xmlns");
				 prefix.SetText(aliases.Get(i));
				 colon = prefix.IndexOf(":");
				if (colon > 0) {
					 prefix.KeepRange(0, colon);
					 name.Append(":");
					 name.Append(prefix.GetText());
					if (result.IndexOf(name.GetText()) < 0) {
						 result.Add(name.GetText());
					} 
				} 
			}
			 name.SetText("xmlns");
			 prefix.SetText(context.GetName());
			 colon = prefix.IndexOf(":");
			if (colon > 0) {
				 prefix.KeepRange(0, colon);
				 name.Append(":");
				 name.Append(prefix.GetText());
			} 
			if (result.IndexOf(name.GetText()) < 0) {
				 result.Add(name.GetText());
			} 
		}
		/// <summary>
		/// Finds the nearest ancestor whose usage marks name and compares the value in scope at
		/// that depth with the current value; equal means the ancestor's declaration already covers
		/// it.
		/// </summary>
		private  bool IsRenderedByAncestor( string name){
			for (int depth = StackDepth() - 2; depth >= 0; depth--) {
				 XmlNamespaceContext frame = FrameAt(depth);
				 NamespaceUsage usage = FindUsage(frame.GetElementId());
				if (usage  !=  null && usage.IsNamespaceUsed(name)) {
					 TextBuffer rendered = new TextBuffer();
					 rendered.SetText(RenderAncestorFrom(name, depth));
					return rendered.IsEqual(RenderAncestor(name, true));
				} 
			}
			if (ContainsText("", RenderAncestor(name, true))) {
				return true;
			} 
			return false;
		}
		/// <summary>
		/// Routes one parsed event: 1 writes a start tag, 2 an end tag, 5 a normalized instruction,
		/// 0 text, 6 a section, 4 normalized text only when comments are included, and 3 passes
		/// unchanged only in modes 1, 3 and 5.
		/// </summary>
		protected internal override void DispatchEvent( int eventType,  string text,  string type,  string name,  string endName){
			if (eventType  ==  1) {
				 // Counted before the exclusive check so both passes number elements identically.
				 elementCounter++;
			} 
			// The first exclusive pass writes nothing; it only records namespace usage.
			if (IsExclusiveCanonicalization() && pass  ==  0) {
				 TrackUsage(eventType);
				return;
			} 
			if (eventType  ==  1) {
				 StringList namespaceNames = new StringList();
				 StringList attributeNames = new StringList();
				 StringList namespaceValues = new StringList();
				 StringList attributeValues = new StringList();
				 TextBuffer startTag = new TextBuffer();
				 CollectAttributes(namespaceNames, attributeNames, namespaceValues, attributeValues);
				 WriteStartTag(name, namespaceNames, attributeNames, namespaceValues, attributeValues, startTag);
				 EmitOutput(eventType, startTag.GetText());
			}
			else if (eventType  ==  2) {
				 TextBuffer endTag = new TextBuffer();
				 WriteEndTag(endName, endTag);
				 EmitOutput(eventType, endTag.GetText());
			}
			else if (eventType  ==  5) {
				 TextBuffer instruction = new TextBuffer();
				 instruction.SetText(NormalizeProcessingInstruction(text));
				// An instruction containing "xml version" is dropped, as is one that normalizes to
				// nothing.
				if (instruction.Contains("xml version")) {
					return;
				} 
				if (instruction.Length()  ==  0) {
					return;
				} 
				 EmitOutput(eventType, instruction.GetText());
			}
			else if (eventType  ==  3) {
				if (mode  ==  1 || mode  ==  3 || mode  ==  5) {
					 EmitOutput(eventType, text);
				} 
			}
			else if (eventType  ==  0) {
				 EmitOutput(eventType, NormalizeText(text));
			}
			else if (eventType  ==  6) {
				 EmitOutput(eventType, RenderSection(type, name, text));
			}
			else if (eventType  ==  4) {
				if (includeComments) {
					 EmitOutput(eventType, NormalizeText(text));
				} 
			} 
		}
		/// <summary>
		/// In exclusive modes the first Finish starts the second pass by resetting the counter,
		/// closing the output and calling Process again; the second Finish clears the usage records
		/// and completes normally.
		/// </summary>
		protected internal override void Finish(){
			if (IsExclusiveCanonicalization()) {
				if (pass  ==  0) {
					 pass = 1;
					 elementCounter = 0;
					 CloseOutputFile();
					 Process();
				}
				else {
					 pass = 0;
					 elementCounter = 0;
					 namespaceUsages.Clear();
					base.Finish();
				} 
			}
			else {
				base.Finish();
			} 
		}
		/// <summary>
		/// Events 5 and 3 at top level are separated from earlier output by a newline and set
		/// pendingNewline; other non-empty output first writes any pending newline. For
		/// "&lt;?pi?&gt;" before the root, the result is "&lt;?pi?&gt;\n&lt;root&gt;".
		/// </summary>
		protected internal override void EmitOutput( int eventType,  string text){
			if (eventType  ==  5 || eventType  ==  3) {
				if (StackDepth()  ==  0) {
					if (hasOutput) {
						 WriteOutput("\n");
					} 
					 WriteOutput(text);
					 pendingNewline = true;
				}
				else {
					if (pendingNewline && TextLength(text) > 0) {
						 WriteOutput("\n");
						 pendingNewline = false;
					} 
					 WriteOutput(text);
				} 
			}
			else {
				if (pendingNewline && TextLength(text) > 0) {
					 WriteOutput("\n");
					 pendingNewline = false;
				} 
				 WriteOutput(text);
			} 
			if (!hasOutput && TextLength(text) > 0) {
				 hasOutput = true;
			} 
		}
	}
		/// <summary>
		/// Holds an ordered chain of transforms; each stage's output is fed to the next stage, and
		/// the last stage's output is collected in outputBuffer.
		/// </summary>
		internal class TransformPipe : XmlAlgorithmMapper, IEventListener {
		protected internal SharedCore.ObjectList processors = new SharedCore.ObjectList();
		protected internal TextBuffer outputBuffer = new TextBuffer();

		internal TransformPipe()
		{
			 Reset();
		}
		public  int GetProcessorCount()
		{
			return processors.Count();
		}
		/// <summary>
		/// Each processor reports back to this pipe with its position as its index, so ProcessStage
		/// knows which stage produced the text.
		/// </summary>
		public  void AddSimpleProcessor( string items,  int mode){
			 FilteredXmlTransform created = new FilteredXmlTransform(null, new object());
			 processors.Add(created);
			 FilteredXmlTransform processor = (FilteredXmlTransform) processors.Get(processors.Count() - 1);
			 processor.SetListener(this);
			 processor.SetCursor(GetCursor());
			 processor.SetIndex(processors.Count() - 1);
			 processor.SetAppendOutput(false);
			 processor.SetMode(mode);
			 processor.SetFilterItems(items);
			if (processor.GetCursor() != null) {
				 processor.SetStreaming(true);
			} 
		}
		public  void AddCanonicalizerDefault( string method,  string inputText,  bool includeComments,  bool normalizeNewlines,  string inclusivePrefixes)
		{
			 AddCanonicalizer(method, inputText, includeComments, normalizeNewlines, inclusivePrefixes, false);
		}
		/// <summary>
		/// The mode is set before the flags, and the streaming setting it makes is replaced with
		/// true when a cursor exists.
		/// </summary>
		public  void AddCanonicalizer( string method,  string inputText,  bool includeComments,  bool normalizeNewlines,  string inclusivePrefixes,  bool exclusive){
			 CanonicalizationTransform created = new CanonicalizationTransform(this, new object());
			 processors.Add(created);
			 CanonicalizationTransform canonicalizer = (CanonicalizationTransform) processors.Get(processors.Count() - 1);
			 canonicalizer.SetListener(this);
			 canonicalizer.SetCursor(GetCursor());
			 canonicalizer.SetIndex(processors.Count() - 1);
			 canonicalizer.SetAppendOutput(false);
			 canonicalizer.SetInputText(inputText);
			 canonicalizer.SetCanonicalizationMode(MethodToMode(method));
			 canonicalizer.SetIncludeComments(includeComments);
			 canonicalizer.SetNormalizeNewlines(normalizeNewlines);
			 canonicalizer.SetInclusivePrefixList(inclusivePrefixes);
			 canonicalizer.SetExclusive(exclusive);
			if (canonicalizer.GetCursor() != null) {
				 canonicalizer.SetStreaming(true);
			} 
		}
		public  override void ResetPipe()
		{
			 processors.Clear();
			 outputBuffer.Clear();
		}
		/// <summary>
		/// Pushes input into the first stage; diagnostics are written once the last chunk arrives.
		/// </summary>
		public  void ProcessInputData( string text,  bool isLast)
		{
			if (processors.Count() > 0) {
				 ((FilteredXmlTransform) processors.Get(0)).WriteText(text, isLast);
			} 
			if (isLast) {
				 WriteDiagnostics();
			} 
		}
		/// <summary>
		/// Runs the first stage on whole input; later stages receive its output through
		/// ProcessStage and EndStage.
		/// </summary>
		public  void RunWithInput( string input)
		{
			 outputBuffer.Clear();
			if (processors.Count() > 0) {
				 FilteredXmlTransform first = (FilteredXmlTransform) processors.Get(0);
				 first.SetInputFile(input);
				 first.Process();
			} 
			 WriteDiagnostics();
		}
		public virtual string GetOutput()
		{
			return outputBuffer.GetText();
		}
		/// <summary>
		/// A stage that is not last forwards its text to the next stage; the last stage's text is
		/// appended to the output.
		/// </summary>
		public virtual void ProcessStage( int stage,  string text){
			if (stage < GetProcessorCount() - 1) {
				 ((FilteredXmlTransform) processors.Get(stage + 1)).WriteText(text, false);
			}
			else {
				 outputBuffer.Append(text);
			} 
		}
		/// <summary>
		/// The end of one stage becomes a final empty write to the next, so each stage finishes in
		/// turn.
		/// </summary>
		public virtual void EndStage( int stage){
			if (stage < GetProcessorCount() - 1) {
				 ((FilteredXmlTransform) processors.Get(stage + 1)).WriteText("", true);
			}
		}
		/// <summary>
		/// Maps a method name, case-insensitively, to a mode number; an unknown name throws
		/// EngineException with ReservedCode602.
		/// </summary>
		private  int MethodToMode( string method){
			int result = -1;
			 TextBuffer name = new TextBuffer();
			 name.SetText(method);
			if (name.EqualsIgnoreCase(ExcC14NName)) {
				 result = 2;
			}
			else if (name.EqualsIgnoreCase(ExcC14NCommentsName)) {
				 result = 3;
			}
			else if (name.EqualsIgnoreCase(C14NName)) {
				 result = 0;
			}
			else if (name.EqualsIgnoreCase(C14NCommentsName)) {
				 result = 1;
			}
			else if (name.EqualsIgnoreCase(C14N11Name)) {
				 result = 4;
			}
			else if (name.EqualsIgnoreCase(C14N11CommentsName)) {
				 result = 5;
			}
			else {
				 TextBuffer message = new TextBuffer();
				 message.SetText("The transform method '{0}' is not supported.");
				 message.Replace("{0}", method);
				throw new EngineException(ReservedCode602, message.GetText());
			} 
			return result;
		}
		/// <summary>
		/// Runs only when a cursor exists; each processor's recorded text is reported and then
		/// cleared so the next run starts empty.
		/// </summary>
		protected internal virtual void WriteDiagnostics(){
			if (GetCursor() == null) {
				return;
			} 
			 NotifyWarning(FormatInt("The pipe contains {0} XML processors.", processors.Count()));
			for (int i = 0; i < processors.Count(); i++) {
				 FilteredXmlTransform processor = (FilteredXmlTransform) processors.Get(i);
				 NotifyWarning(FormatInt("Input for processor {0}:", i));
				 NotifyWarning(processor.OutputText());
				 processor.SetOutputText("");
			}
			 NotifyWarning("Output for the last processor:");
			 NotifyWarning(outputBuffer.GetText());
		}
	}
		/// <summary>
		/// Replaces the last stage's text output with a digest of its bytes, so GetOutput returns
		/// base64 digest text.
		/// </summary>
		internal class DigestPipe : TransformPipe {
		private HashStream hash;
		private long byteCount;
		private TextBuffer digestAlgorithm = new TextBuffer();
		private TextBuffer digestInput = new TextBuffer();

		public DigestPipe()
		{
			 hash = new HashStream(null, new object());
			 hash.SetEncrypting(false);
			 byteCount = (long) 0;
		}
		/// <summary>
		/// "SHA1" maps to algorithm 0, Sha256Name to 2 and Sha512Name to 4; anything else throws
		/// EngineException.
		/// </summary>
		public  void SetDigestAlgorithm( string algorithm){
			 digestAlgorithm.SetText(algorithm);
			if (digestAlgorithm.EqualsIgnoreCase("SHA1")) {
				 hash.SetAlgorithm(0);
				return;
			}
			else if (digestAlgorithm.EqualsIgnoreCase(Sha256Name)) {
				 hash.SetAlgorithm(2);
				return;
			}
			else if (digestAlgorithm.EqualsIgnoreCase(Sha512Name)) {
				 hash.SetAlgorithm(4);
				return;
			}
			else {
				 TextBuffer message = new TextBuffer();
				 message.SetText("The hash algorithm '{0}' is not supported.");
				 message.Replace("{0}", algorithm);
				throw new EngineException(ReservedCode602, message.GetText());
			} 
		}
		public  void SetByteCount( long value)
		{
			 byteCount = value;
		}
		public  long GetByteCount()
		{
			return byteCount;
		}
		/// <summary>
		/// Last-stage text is hashed incrementally and its byte length added to byteCount; earlier
		/// stages forward as usual.
		/// </summary>
		public  override void ProcessStage( int stage,  string text){
			if (stage  ==  GetProcessorCount() - 1) {
				 CaptureDigestInput(text);
				byte[] data = ByteArrayHelper.ToBytes(text);
				 byteCount += (long) data.Length;
				 hash.ProcessBlock(data, false);
			}
			else {
				base.ProcessStage(stage, text);
			} 
		}
		public  override void EndStage( int stage){
			if (stage  ==  GetProcessorCount() - 1) {
				 // An empty final block closes the hash, and the base64 result replaces whatever
				 // outputBuffer held.
				 hash.ProcessBlock(new byte[] { }, true);
				 outputBuffer.SetText(ByteArrayHelper.BytesToString(ByteArrayHelper.ToBase64(hash.GetOutputBytes())));
			}
			else {
				base.EndStage(stage);
			} 
		}
		protected internal override void WriteDiagnostics(){
			if (GetCursor() == null) {
				return;
			} 
			 NotifyWarning(FormatOne("The digest method of the pipe is {0}.", digestAlgorithm.GetText()));
			 NotifyWarning(FormatInt("There are {0} XML processors.", processors.Count()));
			for (int i = 0; i < processors.Count(); i++) {
				 FilteredXmlTransform processor = (FilteredXmlTransform) processors.Get(i);
				 NotifyWarning(FormatInt("Input for processor {0}:", i));
				 NotifyWarning(processor.OutputText());
				 processor.SetOutputText("");
			}
			 NotifyError("Output for the last processor:");
			 NotifyError(digestInput.GetText());
			 NotifyWarning("The digest value of the pipe:");
			 NotifyWarning(outputBuffer.GetText());
			 // The captured digest input is cleared after reporting so it does not carry into the
			 // next run.
			 digestInput.Clear();
		}
		private  void CaptureDigestInput( string text){
			// Text is kept only at log level 3, for the report in WriteDiagnostics.
			if (GetCursor() == null || GetCursor().GetLogLevel()  !=  3) {
				return;
			} 
			 digestInput.Append(text);
		}
	}
}
