/*
 * Feeds an XML parser from one of several inputs and writes the text produced for each parser
 * event to one of several outputs. Process picks the input, and every path pushes characters
 * through WriteCharBuffer, which drops a leading byte order mark, counts characters, parses them
 * and calls Finish on the final chunk. Parser callbacks become numbered events passed through
 * Dispatch, DispatchEvent and EmitOutput, which subclasses may override, ending in WriteOutput.
 * Input can be captured to a file or OutputText while read, and a listener hears about output and
 * the end of a document.
 */
using SharedCore;
using System;
using System.IO;
using System.Text;
namespace App.Crypto {
internal class XmlOutputTransform : XmlAlgorithmMapper {
private int _index;
private bool _enabled;
private bool _appendOutput;
private bool _streaming;
private bool _overwrite;
/// <summary>
/// Counts characters parsed since the last CloseOutputFile. Zero marks the start of a document for
/// byte order mark removal.
/// </summary>
private long _charCount;
private IEventListener _listener;
protected internal StreamAdapter InputSource;
protected internal StreamAdapter OutputSink;
private StreamAdapter _outputFileStream;
private StreamAdapter _captureStream;
private TextBuffer _xmlText = new TextBuffer();
private TextBuffer _inputFile = new TextBuffer();
private TextBuffer _outputFile = new TextBuffer();
private TextBuffer _outputText = new TextBuffer();
private TextBuffer _resultText = new TextBuffer();
public XmlOutputTransform(object owner, object context) : base(owner, context) {
try {
Reset();
} catch (EngineException) {
}
}
public void SetInputSource(StreamAdapter source) {
InputSource = source;
}
public void SetOutputSink(StreamAdapter sink) {
OutputSink = sink;
}
/// <summary>
/// Reads in 4096-char chunks decoded with GetEncodingName(), capturing and parsing each chunk. The
/// empty final call ends the document, and I/O failures surface as EngineException with
/// ReadErrorCode.
/// </summary>
private void ReadFromStream(StreamAdapter source) {
int count = 0;
try {
StreamReader reader = new StreamReader(StreamAdapter.AsStream(
source),
Encoding.GetEncoding(GetEncodingName()));
char[] buffer = new char[4096];
while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
CaptureInput(new string(buffer, 0, count), false);
WriteCharBuffer(buffer, count, false);
}
CaptureInput("", true);
WriteCharBuffer(buffer, 0, true);
}
catch (IOException ex) {
throw new EngineException(ex, ReadErrorCode,
EngineException.GetMessage(ex));
}
}
public string InputFile() {
return _inputFile.GetValue();
}
public string OutputFile() {
return _outputFile.GetValue();
}
public string OutputText() {
return _outputText.GetValue();
}
public string ResultText() {
return _resultText.GetValue();
}
public string XmlText() {
return _xmlText.GetValue();
}
public int Index() {
return _index;
}
public bool IsEnabled() {
return _enabled;
}
public bool AppendOutput() {
return _appendOutput;
}
public bool IsStreaming() {
return _streaming;
}
public bool Overwrite() {
return _overwrite;
}
public long CharCount() {
return _charCount;
}
public void SetInputFile(string value) {
_inputFile.Set(value);
}
public void SetOutputFile(string value) {
_outputFile.Set(value);
}
public void SetOutputText(string value) {
_outputText.Set(value);
}
public void SetResultText(string value) {
_resultText.Set(value);
}
public void SetXmlText(string value) {
_xmlText.Set(value);
}
public void SetIndex(int value) {
_index = value;
}
public void SetEnabled(bool value) {
_enabled = value;
}
public void SetAppendOutput(bool value) {
_appendOutput = value;
}
public void SetStreaming(bool value) {
_streaming = value;
}
public void SetOverwrite(bool value) {
_overwrite = value;
}
public void SetListener(IEventListener listener) {
_listener = listener;
}
/// <summary>
/// Pushes caller text to capture and the parser. Pass final as true on the last piece to finish the
/// document.
/// </summary>
public void WriteText(string text, bool final) {
CaptureInput(text, final);
WriteString(text, GetLength(text), final);
}
/// <summary>
/// Only the first usable input is processed, and an Available() failure counts as no data, so
/// Process falls through to the next source.
/// </summary>
public void Process() {
IProcessor processor;
if (InputSource != null) {
int available = -1;
try {
available = InputSource.Available();
}
catch (IOException) {
}
if (available > 0) {
ReadFromStream(InputSource);
return;
}
}
processor = GetCursor();
if (processor != null && processor.HasInput() && !processor.IsInputDone()) {
ProcessFromProcessor();
return;
}
// XmlText goes to ParseFile, so it is opened as a file path just like InputFile.
if (_xmlText.Length() > 0) {
ParseFile(_xmlText.GetValue());
return;
}
if (_inputFile.Length() > 0) {
ParseFile(_inputFile.GetValue());
return;
}
// With no input, OutputText is parsed as the whole document in one final chunk.
if (_outputText.Length() > 0) {
WriteString(_outputText.GetValue(), _outputText.Length(), true);
}
}
/// <summary>
/// Copies only input-side settings, leaving output file, sink, flags and listener unchanged.
/// </summary>
public void CopySettings(XmlOutputTransform other) {
SetInputSource(other.InputSource);
SetXmlText(other.XmlText());
SetInputFile(other.InputFile());
SetOutputText(other.OutputText());
}
/// <summary>
/// Resetting _charCount to zero means the next first character is checked again for a byte order
/// mark.
/// </summary>
public override void Reset() {
base.Reset();
EnableParsing(true);
EnableNamespaces(true);
EnableEvents(true);
_index = -1;
_enabled = true;
_appendOutput = false;
_charCount = 0L;
_listener = null;
Cursor = null;
}
private void WriteString(string text, int count, bool final) {
WriteCharBuffer(text.ToCharArray(), count, final);
}
private void ParseFile(string path) {
int count = 0;
TextReader reader = null;
try {
reader = BlockCopier.CreateReader(StreamAdapter.Wrap(new CachedStreamSource(StreamAdapter.AsStream(new FileDataSource(
path)))), GetEncodingName());
// Reads chunks of BufferSize chars and calls ProcessPendingEvents after each chunk. Close errors
// are ignored, so the reported error is the IOException wrapped with ParseErrorCode.
char[] buffer = new char[BufferSize];
while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
WriteCharBuffer(buffer, count, false);
ProcessPendingEvents();
}
WriteCharBuffer(buffer, 0, true);
}
catch (IOException ex) {
throw new EngineException(ex, ParseErrorCode,
"Could not parse XML file: " + EngineException.GetMessage(ex));
} finally {
if (reader != null) {
try {
reader.Close();
}
catch (IOException) {
}
}
}
}
private void ProcessFromProcessor() {
IProcessor processor = GetCursor();
if (processor == null) {
return;
}
// The loop runs until Invoke sets state[0]. Each pass clears the input text first so a pass that
// adds nothing yields empty text.
bool[] state = new bool[2];
state[0] = false;
while (!state[0]) {
processor.SetInputText("");
processor.Invoke(-1, 1, state);
string text = processor.GetInputText();
CaptureInput(text, false);
WriteString(text, GetLength(text), false);
}
// Marking input done stops Process from choosing this processor again.
processor.SetInputDone(true);
CaptureInput("", true);
WriteString("", 0, true);
}
private void CaptureInput(string text, bool final) {
// Capture runs only while streaming or when XmlText is set. It writes to the XmlText path if set,
// else InputFile, opening the file on first use and closing it on the final call.
if (_streaming || _xmlText.Length() > 0) {
string path = _xmlText.Length() > 0 ? _xmlText.GetValue() : _inputFile.GetValue();
if (GetLength(path) > 0) {
try {
if (_captureStream == null) {
_captureStream = new FileOutputStream(path);
}
_captureStream.Write(ByteArrayHelper.GetBytes(text));
_captureStream.Flush();
if (final && _captureStream != null) {
try {
_captureStream.Close();
}
catch (Exception) {
}
_captureStream = null;
}
}
catch (Exception ex) {
// Clearing the stream before throwing makes a later capture open the file anew.
try {
_captureStream.Close();
}
catch (Exception) {
}
_captureStream = null;
throw new EngineException(ReservedCode607,
FormatTwo("Failed to write XML to file \"{0}\": {1}.", path,
EngineException.GetMessage(ex)));
}
} else {
// With no path, captured text accumulates in OutputText instead.
_outputText.Append(text);
}
}
}
/// <summary>
/// Event codes: 0 begin document, 1 start element, 2 end element, 3 text, 4 comment, 5 processing
/// instruction, 6 attribute, 7 whitespace. Each carries GetPendingOutput() as the text to emit.
/// </summary>
public override void OnBeginDocument(string text) {
Dispatch(0, GetPendingOutput(), text, null, null);
}
/// <summary>
/// Document type, XML declaration, entity references and errors produce no event.
/// </summary>
public override void OnDocumentType(string name, string value) {
}
public override void OnXmlDeclaration(string text) {
}
public override void OnComment(string text) {
Dispatch(4, GetPendingOutput(), text, null, null);
}
public override void OnEntityReference(string name, TextBuilder value) {
}
public override void OnStartElement(string text, string detail, string extra,
bool flag) {
Dispatch(1, GetPendingOutput(), text, detail, extra);
}
public override void OnEndElement(string text, string detail, string extra,
bool flag) {
Dispatch(2, GetPendingOutput(), text, detail, extra);
}
public override void OnProcessingInstruction(string text) {
Dispatch(5, GetPendingOutput(), text, null, null);
}
public override void OnText(string text) {
Dispatch(3, GetPendingOutput(), text, null, null);
}
public override void OnAttribute(string text, string detail) {
Dispatch(6, GetPendingOutput(), text, detail, null);
}
public override void OnWhitespace(string text) {
Dispatch(7, GetPendingOutput(), text, null, null);
}
public override void OnError(int code, string message) {
}
protected internal virtual void Dispatch(int eventType, string output, string text,
string detail, string extra) {
DispatchEvent(eventType, output, text, detail, extra);
}
protected internal virtual void DispatchEvent(int eventType, string output, string text,
string detail, string extra) {
EmitOutput(eventType, output);
}
protected internal virtual void WriteCharBuffer(char[] buffer, int count, bool final) {
int offset = 0;
// 65279 is U+FEFF, the byte order mark. It is dropped only when no characters have been counted
// yet, that is, at the start of a document.
if (_charCount == 0L && count > 0 && buffer[0] == 65279) {
offset++;
count--;
}
_charCount += count;
ParseChars(buffer, offset, count);
if (final) {
Finish();
}
}
protected internal virtual void EmitOutput(int eventType, string output) {
WriteOutput(output);
}
/// <summary>
/// Closing the output file also resets the character count. The processor then gets a closing call
/// with state[0] true, and the listener receives this transform's index.
/// </summary>
protected internal virtual void Finish() {
FlushParser();
CloseOutputFile();
IProcessor processor = GetCursor();
if (processor != null && processor.HasOutput() && processor.IsOutputActive()) {
bool[] state = new bool[2];
state[0] = true;
processor.SetOutputText("");
processor.Invoke(-1, 2, state);
processor.SetOutputActive(false);
}
if (_listener != null) {
_listener.OnEnd(_index);
}
}
protected internal void CloseOutputFile() {
if (_outputFileStream != null) {
try {
_outputFileStream.Close();
}
catch (Exception) {
}
_outputFileStream = null;
}
_charCount = 0L;
}
protected internal void WriteOutput(string text) {
// When disabled nothing is written, but the listener below is still told of the text.
if (_enabled) {
IProcessor processor;
// An OutputSink takes precedence: text goes there and to ResultText only if AppendOutput is set.
// The processor, output file and listener are skipped.
if (OutputSink != null) {
try {
OutputSink.Write(ByteArrayHelper.GetBytes(text));
OutputSink.Flush();
}
catch (Exception ex) {
throw new EngineException(ReservedCode607,
FormatOne(
"Failed to write XML to output stream \"{0}\".",
EngineException.GetMessage(ex)));
}
if (_appendOutput) {
_resultText.Append(text);
}
return;
}
processor = GetCursor();
// An active processor receives the text, and the file or ResultText handling below still runs.
if (processor != null && processor.HasOutput() && processor.IsOutputActive()) {
bool[] state = new bool[2];
state[0] = false;
processor.SetOutputText(text);
processor.Invoke(-1, 2, state);
}
if (_outputFile.Length() > 0) {
// Existence is checked only before the file is first opened, so later writes of the same document
// go to the open stream.
if (_outputFileStream == null && !Overwrite() && new FileHandle(_outputFile.GetValue())
.Exists()) {
throw new EngineException(111,
"OutputFile already exists and Overwrite is False.");
}
try {
if (_outputFileStream == null) {
_outputFileStream = new FileOutputStream(_outputFile.GetValue());
}
_outputFileStream.Write(ByteArrayHelper.GetBytes(text));
_outputFileStream.Flush();
}
catch (Exception ex) {
CloseOutputFile();
throw new EngineException(ReservedCode607,
FormatTwo("Failed to write XML to file \"{0}\": {1}.",
_outputFile.GetValue(), EngineException.GetMessage(ex)));
}
if (_appendOutput) {
_resultText.Append(text);
}
} else {
// Without an output file, text always goes to ResultText regardless of AppendOutput.
_resultText.Append(text);
}
}
if (_listener != null) {
_listener.OnOutput(_index, text);
}
}
}
}
