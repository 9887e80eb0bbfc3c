/*
 * Filters the event stream of XmlOutputTransform so that only events inside, or only events
 * outside, elements matched by a set of selector paths are emitted. Each start element pushes an
 * XmlNamespaceContext frame holding the element name and attributes. Every filter updates its
 * state against that frame and its parent. The first filter that matches marks the frame and
 * records its source path as the matched item. The matching end element clears that item and pops
 * the frame, and the frame stack also answers namespace prefix lookups.
 */
using SharedCore;
namespace App.Crypto {
internal class FilteredXmlTransform : XmlOutputTransform {
private int _mode;
private ObjectList _frames = new ObjectList();
private ObjectList _filters = new ObjectList();
private TextBuffer _matchedItem = new TextBuffer();
public FilteredXmlTransform(object owner, object context) : base(owner, context) {
try {
Reset();
} catch (EngineException) {
}
}
/// <summary>
/// Joins the filters' source paths with commas, so two filters give "p1,p2". The result lives in
/// the shared OutputBuffer, which the Render methods clear and reuse.
/// </summary>
public string GetFilterList() {
OutputBuffer.Clear();
for (int i = 0; i < _filters.Size(); i++) {
SelectorPath path = (SelectorPath) _filters.Get(i);
if (OutputBuffer.Length() > 0) {
OutputBuffer.Append(",");
}
OutputBuffer.Append(path.GetSourcePath());
}
return OutputBuffer.GetValue();
}
public string GetMatchedItem() {
return _matchedItem.GetValue();
}
public int GetMode() {
return _mode;
}
/// <summary>
/// Replaces all filters with one parsed SelectorPath per comma-separated token.
/// </summary>
public void SetFilterItems(string items) {
StringList tokens = new StringList();
SplitTokens(items, ",", tokens);
_filters.Clear();
for (int i = 0; i < tokens.Size(); i++) {
SelectorPath path = new SelectorPath();
path.ParsePath(tokens.Get(i));
_filters.Add(path);
}
}
public void SetMode(int mode) {
_mode = mode;
}
public int StackDepth() {
return _frames.Size();
}
public string RenderCurrent(string name) {
OutputBuffer.Clear();
if (_frames.Size() > 0) {
TopFrame().TryGetAliasUri(name, OutputBuffer);
}
return OutputBuffer.GetValue();
}
public string RenderAncestor(string name, bool includeCurrent) {
OutputBuffer.Clear();
// Starts at the top frame when includeCurrent is set, otherwise at its parent, and walks towards
// the root, so the nearest frame defining the name wins.
for (int i = includeCurrent ? _frames.Size() - 1 : _frames.Size() - 2; i >= 0; i--) {
if (((XmlNamespaceContext) _frames.Get(i)).TryGetPrefixUri(name, OutputBuffer)) {
return OutputBuffer.GetValue();
}
}
return OutputBuffer.GetValue();
}
public string RenderAncestorFrom(string name, int start) {
OutputBuffer.Clear();
for (int i = start; i >= 0; i--) {
if (((XmlNamespaceContext) _frames.Get(i)).TryGetPrefixUri(name, OutputBuffer)) {
return OutputBuffer.GetValue();
}
}
return OutputBuffer.GetValue();
}
public void CollectNamespaces(StringList target) {
// Skips the top frame and copies prefixes from the parent down to the root.
for (int i = _frames.Size() - 2; i >= 0; i--) {
((XmlNamespaceContext) _frames.Get(i)).CopyPrefixesTo(target, true);
}
}
public XmlNamespaceContext TopFrame() {
if (_frames.Size() == 0) {
return null;
}
return (XmlNamespaceContext) _frames.Last();
}
public XmlNamespaceContext FrameAt(int index) {
if (_frames.Size() == 0) {
return null;
}
return (XmlNamespaceContext) _frames.Get(index);
}
public bool HasNamespaceDeclaration(string qualifiedName, string localName, string namespaceUri) {
TextBuffer attributeName = new TextBuffer();
TextBuffer localPart = new TextBuffer();
TextBuffer prefix = new TextBuffer();
// For "ds:Signature" the declaring attribute is "xmlns:ds", while an unprefixed name looks up the
// "xmlns" default declaration.
SplitQualifiedName(qualifiedName, prefix, localPart);
if (prefix.Length() > 0) {
attributeName.Set("xmlns:");
attributeName.Append(prefix.GetValue());
} else {
attributeName.Set("xmlns");
}
return localPart.EqualsText(localName) && ContainsText(RenderAncestor(attributeName.GetValue(), true), namespaceUri);
}
public override void Reset() {
base.Reset();
_mode = 0;
}
private void CollectAttributes(StringList names, StringList values) {
for (int count = AttributeList.Size(), i = 0; i < count; i++) {
TextBuffer qualifiedName = new TextBuffer();
NamespaceEntry entry = (NamespaceEntry) AttributeList.Get(i);
string prefix = entry.GetPrefix();
string localName = entry.GetLocalName();
string value = entry.GetValue();
qualifiedName.Set(prefix);
if (qualifiedName.Length() > 0) {
qualifiedName.Append(":");
}
qualifiedName.Append(localName);
names.Add(qualifiedName.GetValue());
values.Add(value);
}
}
private void InitFrame(XmlNamespaceContext frame, string name) {
StringList names = new StringList();
StringList values = new StringList();
frame.SetName(name);
CollectAttributes(names, values);
for (int i = 0; i < names.Size(); i++) {
string attributeName = names.Get(i);
string value = values.Get(i);
// Attributes that MatchesText pairs with "xmlns" go into the prefix table read by RenderAncestor,
// and all others become aliases read by RenderCurrent.
if (MatchesText(attributeName, "xmlns")) {
frame.AddPrefix(attributeName, value);
} else {
frame.AddAlias(attributeName, value);
}
}
}
private bool UpdateMatch(XmlNamespaceContext frame) {
// Every filter sees every new frame with its parent, so path states stay in step even while a
// match is open.
for (int i = 0; i < _filters.Size(); i++) {
XmlNamespaceContext parent = _frames.Size() < 2 ? null :
(XmlNamespaceContext) _frames.Get(_frames.Size() - 2);
((SelectorPath) _filters.Get(i)).UpdateStates(parent, frame);
}
// Matches do not nest: while one is open, no filter can start another.
if (_matchedItem.Length() > 0) {
return false;
}
for (int i = 0; i < _filters.Size(); i++) {
SelectorPath path = (SelectorPath) _filters.Get(i);
if (path.MatchesContext(frame)) {
_matchedItem.Set(path.GetSourcePath());
return true;
}
}
return false;
}
private bool IsSuppressed() {
// With no filters, or a mode other than 0, 1 or 2, nothing is suppressed. Mode 0 passes only
// events inside a match, mode 1 only events outside one, and mode 2 passes everything.
if (_filters.Size() > 0) {
switch (_mode) {
case 2:
return false;
case 1:
return _matchedItem.Length() > 0;
case 0:
return _matchedItem.Length() == 0;
}
}
return false;
}
protected internal override void Dispatch(int eventType, string output, string text,
string detail, string extra) {
// The match is updated before the suppression check, so mode 0 emits the matching start tag and
// mode 1 drops it.
if (eventType == 1) {
XmlNamespaceContext context = new XmlNamespaceContext();
_frames.Add(context);
XmlNamespaceContext frame = TopFrame();
InitFrame(frame, detail);
if (UpdateMatch(frame)) {
frame.SetDefaultFlag(true);
}
if (!IsSuppressed()) {
DispatchEvent(eventType, output, text, detail, extra);
return;
}
} else if (eventType == 2) {
// Checked before the match is cleared, so the matched element's closing tag is treated like its
// content.
if (!IsSuppressed()) {
DispatchEvent(eventType, output, text, detail, extra);
}
// Only the frame that opened the match ends it, and the pop keeps the stack in step with element
// nesting.
if (TopFrame().IsDefaultFlag()) {
_matchedItem.Clear();
}
_frames.RemoveAt(_frames.Size() - 1);
return;
} else if (!IsSuppressed()) {
DispatchEvent(eventType, output, text, detail, extra);
}
}
}
}
