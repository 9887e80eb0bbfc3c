/*
 * Turns HTML, given as a string, a stream or a file, into a MIME message. While the source is
 * parsed, the parser calls back into WriteStartTag, AppendHtmlText and the other Write methods.
 * These fill two buffers side by side: a plain-text rendering and a rewritten HTML copy. In the
 * HTML copy, local IMG, LINK and BODY background references become cid: references, and each
 * referenced file is recorded as an image or resource. BuildMessage then assembles one of three
 * shapes: plain text alone, a multipart/alternative, or an outer multipart holding the text,
 * images, attachments and resources, written to a temp file or to memory. Each source setter
 * reparses at once, so parse options must be set before the source. PerformAction lets only one
 * conversion run at a time and removes the temp file afterwards.
 */
using System;
using System.Globalization;
using System.IO;

namespace App.Crypto {
	/// <summary>
	/// One instance is reused across conversions. Initialize and ResetConverter rebuild its buffers
	/// and parser, and the parse callbacks below share the fields declared here.
	/// </summary>
	internal class HtmlMimeConverter : ConverterBase, IConverter {
		/// <summary>
		/// These five control characters stand in for the entities lt, gt, amp, nbsp and quot while
		/// text passes through the parser. ResolveEntity produces them. AppendHtmlText turns them
		/// back into a literal character for plain text and into the entity for HTML, and
		/// WriteStartTag does the same for attribute values. An escaped "&amp;lt;" therefore never
		/// reaches the HTML copy as a bare '&lt;'.
		/// </summary>
		const char LessThanMarker = '\x01';
		const char GreaterThanMarker = '\x02';
		const char AmpersandMarker = '\x03';
		const char NbspMarker = '\x4';
		const char QuoteMarker = '\x5';
		/// <summary>
		/// Values stored in _actionState and passed to PerformAction.
		/// </summary>
		const int ActionNone = 0;
		const int ActionConvert = 1;
		/// <summary>
		/// Nonzero while a conversion runs. It is read and written only while holding the lock on
		/// _xSb, and it is what rejects a second concurrent StartConversion.
		/// </summary>
		int _actionState = 0;
		bool _useTempFile = true;
		string _baseHref = "";
		bool _overrideFilename = false;
		bool _htmlPassThrough = false;
		bool _inPre = false;
		bool _inStyle = false;
		/// <summary>
		/// Set by BuildMessage on success. PerformAction skips building while it is true and clears
		/// it in its finally block, so each conversion starts unbuilt.
		/// </summary>
		bool _messageBuilt = false;
		bool _convertImgDataToCid = false;
		bool _removeStyleContent = false;
		/// <summary>
		/// Created by BuildMessage when ShouldUseTempFile is true. PerformAction deletes and nulls
		/// it once the conversion ends, whether or not the build succeeded.
		/// </summary>
		protected internal SharedCore.FileHandle TempFile = null;
		/// <summary>
		/// Plain-text and HTML renderings filled in parallel by the parse callbacks. BuildMessage
		/// turns them into the text/plain and text/html parts, and an empty HTML buffer means no
		/// alternative part is built.
		/// </summary>
		SharedCore.TextBuilder _plainText = null;
		SharedCore.TextBuilder _htmlText = null;
		SharedCore.StreamAdapter _sourceStream = null;
		/// <summary>
		/// Images become inline parts with a Content-ID; resources are other linked files such as
		/// stylesheets; attachments are MailAttachment objects placed into the body as they are.
		/// </summary>
		SharedCore.ObjectList _images = new SharedCore.ObjectList();
		SharedCore.ObjectList _resources = new SharedCore.ObjectList();
		SharedCore.ObjectList _attachments = new SharedCore.ObjectList();
		XmlNodeNavigator _parser = null;
		/// <summary>
		/// Header text of the outermost multipart that BuildMessage wrote. GetOutput appends it to
		/// the base output, and ClearAttachments empties it.
		/// </summary>
		string _outerHeaders = "";
		string _currentDirectory = "";
		string _sourceFilePath = "";
		string _sourceHtml = "";
		string _tempFilePath = "";
		/// <summary>
		/// Passed unchanged to _xdb for the text parts. It can be read and set through the
		/// MessageTextEncoding property.
		/// </summary>
		int _messageTextEncoding = 1;
		IParserEventSink _eventSink = null;
		string _outerContentType = "";
		/// <summary>
		/// When the owner implements IParserEventSink, it becomes the receiver of the forwarded
		/// parser events.
		/// </summary>
		public HtmlMimeConverter(object owner, object context): base(owner, context) {
			if (owner is IParserEventSink) {
				_eventSink = (IParserEventSink)owner;
			}
			Initialize();
		}
		/// <summary>
		/// Resets state, settings and the three lists, then creates fresh text buffers and a new
		/// parser. The parser is set to keep HTML comments and not to validate '&lt;' characters.
		/// </summary>
		void Initialize() {
			_actionState = ActionNone;
			_useTempFile = true;
			_overrideFilename = false;
			_htmlPassThrough = false;
			_inPre = false;
			_inStyle = false;
			_messageBuilt = false;
			_baseHref = "";
			_images = new SharedCore.ObjectList();
			_resources = new SharedCore.ObjectList();
			_attachments = new SharedCore.ObjectList();
			TempFile = null;
			_plainText = null;
			_htmlText = null;
			_outerHeaders = "";
			_currentDirectory = "";
			_sourceFilePath = "";
			_sourceHtml = "";
			_tempFilePath = "";
			_messageTextEncoding = 1;
			_removeStyleContent = false;
			_outerContentType = "";
			_sourceStream = null;
			_parser = null;
			_plainText = new SharedCore.TextBuilder();
			_htmlText = new SharedCore.TextBuilder();
			// The parser is given this instance; WriteStartTag reads the current tag's attributes
			// back from _parser._1Fc.
			_parser = new XmlNodeNavigator(this, _xSb);
			_parser.Config("HTMLComments=true");
			_parser.Config("ValidateLessThanSign=false");
		}
		public override void ResetConverter() {
			Initialize();
		}
		/// <summary>
		/// The parser is disposed before the base class releases its own resources.
		/// </summary>
		public override void ReleaseResources(bool disposing) {
			if (_parser != null) {
				_parser.Dispose();
			}
			base.ReleaseResources(disposing);
		}
		public override void SetEventSink(object sink) {
			if (sink is IParserEventSink) {
				_eventSink = (IParserEventSink)sink;
			}
			base.SetEventSink(sink);
		}
		/// <summary>
		/// Runs the whole build synchronously through PerformAction. CancelConversion goes through
		/// the ActionNone branch, which only calls _RA.
		/// </summary>
		public override void StartConversion() {
			PerformAction(ActionConvert);
		}
		public override void CancelConversion() {
			PerformAction(ActionNone);
		}
		public override int GetActionState() {
			return _actionState;
		}
		/// <summary>
		/// The outer MIME headers follow whatever text the base class returns.
		/// </summary>
		public override string GetOutput() { 
			return base.GetOutput() + _outerHeaders;
		}
		public string GetTempFilePath() {
			return _tempFilePath;
		}
		public void SetTempFilePath(
			string path) {
			_tempFilePath = ByteArrayHelper.EmptyIfNull(path);
		}
		public string GetOuterContentType() {
			return _outerContentType;
		}
		public void SetOuterContentType(string contentType) {
			_outerContentType = contentType;
		}
		public bool GetUseTempFile() {
			return _useTempFile;
		}
		public void SetUseTempFile(bool value) {
			_useTempFile = value;
		}
		/// <summary>
		/// BuildMessage and PerformAction check this method rather than the field, so an override
		/// decides where output goes.
		/// </summary>
		protected internal virtual bool ShouldUseTempFile() {
			return _useTempFile;
		}
		/// <summary>
		/// Writes the message to a temp-file stream or to a MemoryOutput. partCount counts one text
		/// part plus every image, attachment and resource. With one part and no HTML, only plain
		/// text is produced. With HTML and nothing else, the multipart/alternative is the whole
		/// message. Otherwise an outer multipart holds the text in part 0, followed by the images,
		/// then the attachments, then the resources. The output is closed in finally, and
		/// IOExceptions from closing are swallowed.
		/// </summary>
		protected internal void BuildMessage() {
			SharedCore.StreamAdapter output = null;
			try {
				if (ShouldUseTempFile()) {
					// If opening the stream over the temp file fails with an IOException, the
					// error is rethrown as an EngineException, and the finally block has no output
					// to close.
					TempFile = SharedCore.FileHandle._1kB(_tempFilePath);
					try {
						output = SharedCore.StreamAdapter.Wrap(new SharedCore.CachedStream(SharedCore.StreamAdapter._jhc(new SharedCore.FileOutputStream(TempFile))));
					} catch (System.IO.IOException) {
						throw new EngineException(_6OB, "Error creating temporary file.");
					}
				} else {
					output = new SharedCore.MemoryOutput();
				}
				MultipartBody alternative = null;
				MultipartBody body = new MultipartBody(null, _xSb);
				// Example: 2 images, 1 attachment and 0 resources give partCount 4. Part 0 is the
				// text, parts 1 and 2 are the images, and part 3 is the attachment.
				int partCount = 1 + _images._SiA() + _attachments._SiA() + _resources._SiA();
				// Only plain text exists, so it is appended as the body directly and no MIME
				// structure is written.
				if(partCount == 1 && _htmlText._KGb == 0) {
					base.AppendText(_plainText._iuB());
					_Jib(GetOutput());
				} else {
					body.Config("MaxParts=" + partCount + 3);
					// Every slot is pre-filled with an empty MultipartPart, so the index-based
					// setters below always have a part to write into.
					body._kwA().Clear();
					for (int i = 0; i < partCount; i++) body._kwA().Add(new MultipartPart());
					// The alternative always has two parts: 0 is text/plain, 1 is text/html. Both
					// are encoded through EncodingHelper._yhB and tagged with
					// _messageTextEncoding. A charset parameter is added only when _lqb returns a
					// non-empty name.
					if(_htmlText._KGb > 0) {
						alternative = new MultipartBody(null, _xSb);
						alternative._kwA().Add(new MultipartPart());
						alternative._kwA().Add(new MultipartPart());
						alternative._Ezb(_Rvb());
						alternative._Syc("multipart/alternative");
						alternative._2tB(0, EncodingHelper._yhB(_plainText._iuB()));
						alternative._TrB(0, "text/plain");
						alternative._xdb(0, _messageTextEncoding);
						alternative._2tB(1, EncodingHelper._yhB(_htmlText._iuB()));
						alternative._xdb(1, _messageTextEncoding);
						alternative._TrB(1, "text/html");
						string charset = EncodingHelper._lqb();
						if (charset.Length > 0) {
							alternative._mlb(0, "charset=\"" + charset + "\"");
							alternative._mlb(1, "charset=\"" + charset + "\"");
						}
						// With other parts present, the alternative is serialized into outer part
						// 0 and its headers are copied onto that part, nesting it. Otherwise the
						// alternative itself is written to the output, and its headers become
						// _outerHeaders.
						if (partCount > 1) {
							alternative._n7b();
							body._2tB(0, alternative._LUb());
							body._xdb(0, 4);
							body._eU(0, alternative._lJ());
						} else {
							alternative._rR(output);
							_outerHeaders = alternative._lJ();
							// The body text becomes the MIME preamble line. When a temp file holds
							// the encoded message, its path string is passed to _ipB.
							base.AppendText("\r\n" + "This is a message encoded in MIME format." + "\r\n" + "\r\n");
							if (ShouldUseTempFile()) {
								_ipB(TempFile._aBC());
							}
						}
					} else if (partCount > 1) {
						// No HTML, but other parts exist: part 0 carries the plain text as
						// text/plain, with the charset parameter when one is available.
						if (EncodingHelper._lqb().Length > 0) {
							body._mlb(0, "charset=\"" + EncodingHelper._lqb() + "\"");
						}
						body._2tB(0, _plainText == null ? FipsPolicy.EmptyBytes : EncodingHelper._yhB(_plainText._iuB()));
						body._TrB(0, "text/plain");
						body._xdb(0, _messageTextEncoding);
					}else{
						base.AppendText(_plainText._iuB());
					}
					if(partCount > 1) {
						// An explicit OuterMimeContentType wins. Otherwise the body is
						// multipart/related when images are present, and multipart/mixed when they
						// are not.
						if (_outerContentType.Length > 0) {
							body._Syc(_outerContentType);
						} else if (_images._SiA() > 0) {
							body._Syc("multipart/related");
						} else {
							body._Syc("multipart/mixed");
						}
						int partIndex = 1;
						// Image bytes already held in memory, such as those from AddDataImage, are
						// used directly with their stored content type. Otherwise the file at the
						// resolved path must exist and is attached from disk. Every image is
						// marked inline with its Content-ID in angle brackets.
						for (int i = 0; i < _images._SiA(); i++) {
							string imagePath = GetImage(i).ReadText();
							imagePath = ResolvePath(imagePath);
							byte[] imageData = GetImage(i).GetPayload();
							if(imageData != null && imageData.Length > 0) {
								body._2tB(partIndex, ((EncodedText)_images._B6(i)).GetPayload());
								body._TrB(partIndex, ((MimeResource)_images._B6(i)).GetContentType());
							} else {
								EnsureFileExists(imagePath);
								body._O0A(partIndex, imagePath);
							}
							string contentId = GetImage(i).GetContentId();
							body._cSb(partIndex, "<" + contentId + ">");
							body._QNB(partIndex, "inline");
							partIndex++;
						}
						// Attachments are placed into their slots as they are. When
						// OverrideFilename is set, _51b is first called with the attachment's own
						// _Toc value.
						for (int i = 0; i < GetAttachmentCount(); i++) {
							SharedCore.ObjectList parts = body._kwA();
							MailAttachment attachment = (MailAttachment)_attachments._IjB(i);
							if(_overrideFilename) attachment._51b(attachment._Toc());
							parts._7lA(attachment, partIndex);
							partIndex++;
						}
						// The Content-ID is looked up with a valid index before the path is
						// resolved, so it matches the one written into the HTML during parsing.
						// The file must exist. The extension runs from the last dot; for example,
						// "css/site.css" gives ".css", which takes text/css and encoding value 1.
						// Any other extension keeps the stored content type.
						for (int i = 0; i < _resources._SiA(); i++) {
							string resourcePath = GetResourceName(i);
							string contentId = GetResourceContentId(i, resourcePath);
							resourcePath = ResolvePath(resourcePath);
							EnsureFileExists(resourcePath);
							body._O0A(partIndex, resourcePath);
							body._cSb(partIndex, "<" + contentId + ">");
							body._xdb(partIndex, 2);
							string extension = "";
							if (resourcePath.LastIndexOf(".", System.StringComparison.Ordinal) >= 0) {
								extension = ByteArrayHelper.SubstringFrom(resourcePath, resourcePath.LastIndexOf(".", System.StringComparison.Ordinal));
							}
							if (extension.Equals(".css")) {
								body._xdb(partIndex, 1);
								body._TrB(partIndex, "text/css");
							} else {
								body._xdb(partIndex, 2);
								body._TrB(partIndex, GetResourceContentType(i));
							}
							partIndex++;
						}
						body._rR(output);
						_outerHeaders = body._lJ();
						base.AppendText("\r\n" + "This is a message encoded in MIME format." + "\r\n" + "\r\n");
						if (ShouldUseTempFile()) {
							_ipB(TempFile._aBC());
						}
					}
				}
				// In memory mode, the encoded bytes are turned into a string as Latin-1, one
				// character per byte, and appended after the current text body.
				if (!ShouldUseTempFile()) {
					base.AppendText(base.GetTextBody() + ByteArrayHelper.GetLatin1String(((SharedCore.MemoryOutput)output)._0Sc()));
				}
				_messageBuilt = true;
			} finally {
				if (output != null) {
					try {
						output.Close();
					} catch (System.IO.IOException) {
					}
				}
			}
		}
		/// <summary>
		/// ActionNone only calls _RA. For ActionConvert, the busy check and the state change happen
		/// under the lock on _xSb, and the build itself runs outside it. The finally block always
		/// clears _messageBuilt, deletes the temp file, and resets the state under the lock again.
		/// A failed delete is reported through _dDb instead of being thrown, so the state is still
		/// reset.
		/// </summary>
		void PerformAction(int action) {
			if(action == ActionNone) {
				_RA();
			} else if(action == ActionConvert) {
				object syncRoot = _xSb;
				bool lockTaken = false;
				try {
					System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
					if(_actionState != ActionNone) {
						throw new EngineException(166, "Busy performing current action.");
					}
					_Xsc();
					_actionState = action;
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
				try {
					if(!_messageBuilt) BuildMessage();
					_hsb(3);
				} finally {
					_messageBuilt = false;
					if (TempFile != null) {
						try {
							TempFile._AGb();
						} catch (System.Exception) {
							_dDb(new EngineException(ErrorWriteFailed, "Could not delete temporary file \"" + TempFile._gEC() + "\"."));
						}
						TempFile = null;
					}
					syncRoot = _xSb;
					lockTaken = false;
					try {
						System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
						_actionState = ActionNone;
						_aD();
						_yPA();
					} finally {
						if (lockTaken) {
							System.Threading.Monitor.Exit(syncRoot);
						}
					}
				}
			}
		}
		/// <summary>
		/// Emptying the attachments also drops the outer headers from the last build.
		/// </summary>
		protected internal override void ClearAttachments() {
			if (_attachments != null) {
				_attachments.Clear();
			}
			base.ClearAttachments();
			_outerHeaders = "";
		}
		/// <summary>
		/// Each named property either returns its value as a string for a query, or stores the
		/// request's value and returns "". Unknown names are passed to the base class, and
		/// HTMLComments is answered by the parser. AttachmentType and AttachmentEncoding take the
		/// attachment index from request._ix().
		/// </summary>
		protected internal override string GetOrSetProperty(
			ArgumentReader request) {
			if (request.IsName("CurrentDirectory")) {
				if (request.IsQuery()) {
					return GetCurrentDirectory();
				}
				else {
					SetCurrentDirectory(request.GetString());
				}
			} else if (request.IsName("TempFilePath")) {
				if (request.IsQuery()) {
					return GetTempFilePath();
				}
				else {
					SetTempFilePath(request.GetString());
				}
			} else if (request.IsName("OuterMimeContentType")) {
				if (request.IsQuery()) {
					return GetOuterContentType();
				}
				else {
					SetOuterContentType(request.GetString());
				}
			} else if (request.IsName("OverrideFilename")) {
				if (request.IsQuery()) {
					// bool.ToString yields "True" or "False".
					return GetOverrideFilename().ToString() ?? "";
				}
				else {
					SetOverrideFilename(request.GetBool());
				}
			} else if (request.IsName("AttachmentType")) {
				int index = request._ix();
				if (request.IsQuery()) {
					return ((MailAttachment)_attachments._IjB(index))._Xrc();
				}
				else {
					((MailAttachment)_attachments._IjB(index))._hZA(request.GetString());
				}
			} else if (request.IsName("MessageTextEncoding")) {
				if (request.IsQuery()) {
					return "" + _messageTextEncoding;
				}
				else {
					_messageTextEncoding = request.GetInt();
				}
			} else if (request.IsName("HTMLComments")) {
				return _parser._UEc(request);    
			} else if (request.IsName("UseTempFile")) {
				if (request.IsQuery()) {
					return GetUseTempFile().ToString() ?? "";
				}
				else {
					SetUseTempFile(request.GetBool());
				}
			} else if (request.IsName("AttachmentEncoding")) {
				int index = request._ix();
				if (request.IsQuery()) {
					return "" + ((MailAttachment)_attachments._IjB(index))._Gib();
				}
				else {
					((MailAttachment)_attachments._IjB(index))._Fxb(request.GetInt());
				}
			} else if (request.IsName("ConvertImgData2CID")) {
				if (request.IsQuery()) {
					return _convertImgDataToCid.ToString() ?? "";
				}
				else {
					_convertImgDataToCid = request.GetBool();
				}
			} else if (request.IsName("RemoveStyleContent")) {
				if (request.IsQuery()) {
					return _removeStyleContent.ToString() ?? "";
				}
				else {
					_removeStyleContent = request.GetBool();
				}
			} else {
				return base.GetOrSetProperty(request);
			}
			return "";
		}
		/// <summary>
		/// Reparses immediately. A non-empty _sourceHtml is still read in place of the stream.
		/// </summary>
		public void SetSourceStream(SharedCore.StreamAdapter stream) {
			_sourceStream = stream;
			ParseSource();
		}
		/// <summary>
		/// Throws an EngineException with code _Pxc when the path does not exist on disk.
		/// </summary>
		void EnsureFileExists(
		string path) {
			SharedCore.FileHandle file = new SharedCore.FileHandle(path);
			if(!file._THC()) {
				throw new EngineException(_Pxc, "File '" + path + "' does not exist.");
			}
		}
		public SharedCore.ObjectList GetAttachmentList() {
			return _attachments;
		}
		public MailAttachment GetAttachment(
			int index) {
			EnsureAttachment(index);
			return (MailAttachment)_attachments._B6(index);
		}
		/// <summary>
		/// The index must lie within the current list size, or code 202 is thrown. An empty slot,
		/// such as one left by SetAttachmentCount, is filled with a new MailAttachment on first
		/// access.
		/// </summary>
		internal void EnsureAttachment(int index) {
			if(index < 0 || index >= _attachments._SiA()) {
				throw new EngineException(202, "Invalid AttachmentIndex.");
			}
			if(_attachments._B6(index) == null) {
				_attachments._7lA(new MailAttachment(), index);
			}
		}
		public int GetAttachmentCount() {
			return _attachments._SiA();
		}
		/// <summary>
		/// Negative counts are ignored.
		/// </summary>
		void SetAttachmentCount(
			int count) {
			if(count >= 0) {
				_attachments._ynA(count);
			}
		}
		public bool GetOverrideFilename() {
			return _overrideFilename;
		}
		public void SetOverrideFilename(bool value) {
			_overrideFilename = value;
		}
		/// <summary>
		/// Grows the list by one, then creates the new last entry through GetAttachment and sets
		/// its file name.
		/// </summary>
		public void AddAttachment(string fileName) {
			SetAttachmentCount(GetAttachmentCount() + 1);
			GetAttachment(GetAttachmentCount() - 1).SetFileName(fileName);
		}
		void ClearResources() {
			_images.Clear();
			_resources.Clear();
		}
		/// <summary>
		/// Images, resources, both buffers, the PRE and STYLE flags and the base href are reset, so
		/// every reference is found again by this parse. The HTML string is read in preference to
		/// the stream. A source file, when set, is read after either one, into the same parser.
		/// With HtmlPassThrough set, the characters go straight into the HTML buffer without
		/// parsing, so no plain text or references are produced.
		/// </summary>
		void ParseSource() {
			ClearResources();
			_plainText._TFA(0);
			_htmlText._TFA(0);
			_inPre = false;
			_inStyle = false;
			_baseHref = "";
			_parser._F6A();
			_parser._2rB(GetCharset());
			System.IO.TextReader reader;
			// Input is fed to the parser in blocks of up to 4096 characters.
			char[] buffer = new char[4096];
			int count;
			try {
				if (_sourceHtml.Length > 0 || _sourceStream != null) {
				    if (_sourceHtml.Length > 0) {
						reader = new System.IO.StringReader(_sourceHtml);
					} else {
						reader = BlockCopier._hvc(_sourceStream, EncodingHelper._lqb());
					}
				    while((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
						if (!_htmlPassThrough) {
							_parser._eHB(buffer, 0, count);
						} else {
							_htmlText._E8B(buffer, 0, count);
						}
					}
				}
				if (_sourceFilePath.Length > 0) {
					SharedCore.StreamAdapter fileStream = null;
					try {
						// The file stream is closed in finally, and errors from closing are
						// ignored. An IOException from reading becomes ErrorReadFailed.
						fileStream = SharedCore.StreamAdapter.Wrap(new SharedCore.CachedStreamSource(SharedCore.StreamAdapter._jhc(new SharedCore.FileDataSource(_sourceFilePath))));
						reader = BlockCopier._hvc(fileStream, EncodingHelper._lqb());
						while((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
							if (!_htmlPassThrough) {
								_parser._eHB(buffer, 0, count);
							} else {
								_htmlText._E8B(buffer, 0, count);
							}
						}
					} finally {
						try {
							if(fileStream != null) fileStream.Close();
						} catch(System.Exception) { }
					}
				}
			} catch(System.IO.IOException) {
				throw new EngineException(ErrorReadFailed, "Cannot read file.");
			}
			_parser._noB(false);
		}
		public EncodedText GetImage(
			int index) {
			EnsureImage(index);
			return (EncodedText)_images._B6(index);
		}
		/// <summary>
		/// Works like EnsureAttachment, but creates an EncodedText in an empty slot.
		/// </summary>
		internal void EnsureImage(int index) {
			if(index < 0 || index >= _images._SiA()) {
				throw new EngineException(202, "Inavlid ImageIndex.");
			}
			if(_images._B6(index) == null) {
				_images._7lA(new EncodedText(), index);
			}
		}
		public SharedCore.ObjectList GetImageList() {
			return _images;
		}
		public string GetPlainText() {
			return _plainText._iuB();
		}
		public void SetSourceHtml(string html) {
			_sourceHtml = html;
			ParseSource();
		}
		public string GetCurrentDirectory() {
			return _currentDirectory;
		}
		/// <summary>
		/// An empty directory is stored as ".".
		/// </summary>
		public void SetCurrentDirectory(
			string directory) {
			if (directory.Equals("")) {
				directory = ".";
			}
			_currentDirectory = directory;
		}
		/// <summary>
		/// The path is trimmed first. A rooted path is returned unchanged; any other path is
		/// combined with _currentDirectory through FileHandle._aBC.
		/// </summary>
		string ResolvePath(
			string path) {
			path = path.Trim();
			if (Path.IsPathRooted(path)) {
				return path;
			} else {
				return new SharedCore.FileHandle(_currentDirectory, path)._aBC();
			}
		}
		public string GetSourceFilePath() {
			return _sourceFilePath;
		}
		public void SetSourceFilePath(
			string path) {
			_sourceFilePath = ByteArrayHelper.EmptyIfNull(path);
			ParseSource();
			// The current directory becomes the path up to and including the last FileHandle._TRb
			// separator. With no separator, LastIndexOf gives -1, the substring is empty, and
			// SetCurrentDirectory turns it into ".".
			if(path.Length > 0) {
				SetCurrentDirectory(ByteArrayHelper.SubstringRange(path, 0, path.LastIndexOf(SharedCore.FileHandle._TRb, System.StringComparison.Ordinal) + 1));
			}
		}
		/// <summary>
		/// Letters and digits are copied as they are. Every other character is handed to _ybA as
		/// its integer code rather than appended as a character. The same name always yields the
		/// same identifier.
		/// </summary>
		string EncodeIdentifier(
			string value) {
			SharedCore.TextBuilder result = new SharedCore.TextBuilder();
			for (int i = 0; i < value.Length; i++) {
				char c = value[i];
				if (char.IsLetterOrDigit(c)) {
					result._XWc(c);
				} else {
					result._ybA((int)c);
				}
			}
			return result._iuB();
		}
		/// <summary>
		/// A linear scan with exact string equality on GetName; returns -1 when no entry matches.
		/// </summary>
		int FindByName(
			string name, SharedCore.ObjectList list) {
			for(int i = 0; i < list._SiA(); i++) {
				if(((MimeResource)list._B6(i)).GetName().Equals(name)) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// The name is first normalized with _ueC. An index of -1 or one past the end triggers a
		/// lookup by name. A missing name adds an EncodedText whose content type comes from the
		/// extension, taken from the first dot: "photo.jpg" gives ".jpg" and image/jpeg, and
		/// unknown extensions give application/binary. A null Content-ID is then filled in from
		/// EncodeIdentifier, so repeated references to one name share a single part.
		/// </summary>
		string GetOrAddResource(int index, SharedCore.ObjectList list, string name) {
			name = ByteArrayHelper._ueC(3, name);
			if(index == -1 || index >= list._SiA()) {
				index = FindByName(name, list);
			}
			if(index == -1) {
				string extension = name.IndexOf(".", System.StringComparison.Ordinal) >= 0 ? ByteArrayHelper.SubstringFrom(name, name.IndexOf(".", System.StringComparison.Ordinal)) : "";
				if (ByteArrayHelper._r8B(extension, ".GIF")) {
					list.Add(new EncodedText(name, EncodeIdentifier(name), "image/gif"));
				}else if (ByteArrayHelper._r8B(extension, ".JPG") || ByteArrayHelper._r8B(extension, ".JPEG")) {
					list.Add(new EncodedText(name, EncodeIdentifier(name), "image/jpeg"));
				}else if (ByteArrayHelper._r8B(extension, ".PNG")) {
					list.Add(new EncodedText(name, EncodeIdentifier(name), "image/png"));
				}else if (ByteArrayHelper._r8B(extension, ".BMP")) {
					list.Add(new EncodedText(name, EncodeIdentifier(name), "image/bmp"));
				}else {
					list.Add(new EncodedText(name, EncodeIdentifier(name), "application/binary"));
				}
				index = list._SiA() - 1;
			}
			string contentId = ((EncodedText)list._B6(index)).GetContentId();
			if(contentId == null) {
				((EncodedText)list._B6(index)).SetContentId(contentId = EncodeIdentifier(name));
			}
			return contentId;
		}
		/// <summary>
		/// Accepts only "data:&lt;type&gt;;&lt;encoding&gt;,&lt;payload&gt;" with the base64
		/// encoding, and returns "" otherwise. For example, "data:image/png;base64,AAAA" gives type
		/// "image/png". The ID combines the encoded media type with a hash of the decoded bytes, so
		/// identical images are stored once, and later matches return the existing entry's
		/// Content-ID.
		/// </summary>
		string AddDataImage(string url) {
			if(!url.StartsWith("data:", System.StringComparison.Ordinal)) {
				return "";
			}
			url = ByteArrayHelper.SubstringFrom(url, "data:".Length);
			int separator = url.IndexOf(";", System.StringComparison.Ordinal);
			if(separator < 0) {
				return "";
			}
			string mediaType = ByteArrayHelper.SubstringRange(url, 0, separator);
			url = ByteArrayHelper.SubstringFrom(url, separator + 1).Trim();
			separator = url.IndexOf(",", System.StringComparison.Ordinal);
			if(separator < 0) {
				return "";
			}
			string encoding = ByteArrayHelper.SubstringRange(url, 0, separator).Trim();
			url = ByteArrayHelper.SubstringFrom(url, separator + 1).Trim();
			if(!ByteArrayHelper._r8B(encoding, "base64")) {
				return "";
			}
			byte[] data = ByteArrayHelper._fN(url);
			string contentId = "data-" + EncodeIdentifier(mediaType) + "-sha1-" + ByteArrayHelper._f0c(HashHelper._JqA(data));
			int existing = FindByName(contentId, _images);
			if(existing >= 0) {
				return ((EncodedText)_images._IjB(existing)).GetContentId();
			}
			_images.Add(new EncodedText(data, contentId, mediaType));
			return contentId;
		}
		string GetImageContentId(
			int index, string name) {
			return GetOrAddResource(index, _images, name);
		}
		string GetResourceContentId(
			int index, string name) {
			return GetOrAddResource(index, _resources, name);
		}
		string GetResourceName(
			int index) {
			return ((MimeResource)_resources._B6(index)).GetName();
		}
		string GetResourceContentType(
			int index) {
			return ((MimeResource)_resources._B6(index)).GetContentType();
		}
		/// <summary>
		/// The text body is the plain rendering built during parsing.
		/// </summary>
		public override string GetTextBody() {
			return _plainText._iuB();
		}
		/// <summary>
		/// Replaces the plain buffer rather than adding to it; null leaves the buffer empty.
		/// </summary>
		public override void AppendText(
			string text) {
			_plainText._TFA(0);
			if (text != null) {
				_plainText._LGb(text);
			}
		}
		public bool GetHtmlPassThrough() {
			return _htmlPassThrough;
		}
		public void SetHtmlPassThrough(bool value) {
			_htmlPassThrough = value;
		}
		/// <summary>
		/// If _P0c holds for the base, the relative value is returned, and if it holds for the
		/// relative value, the base is returned. A relative value with ':' as its second character
		/// is returned unchanged. A leading slash cuts the base after its first '/' or '\' and
		/// drops the slash: base "site/pages" with "/img/a.png" gives "site/img/a.png". Otherwise a
		/// '/' is added as needed: "site/pages" with "img/a.png" gives "site/pages/img/a.png".
		/// </summary>
		static string CombineUrl(string baseUrl, string relative) {
			if(ByteArrayHelper._P0c(baseUrl)) {
				return relative;
			}
			if(ByteArrayHelper._P0c(relative)) {
				return baseUrl;
			}
			if(relative.Length > 1 && relative[1] == ':') {
				return relative;
			}
			if(relative.StartsWith("/", System.StringComparison.Ordinal) || relative.StartsWith("\\", System.StringComparison.Ordinal)) {
				int separator = baseUrl.IndexOf("/", System.StringComparison.Ordinal);
				if(separator < 0) {
					separator = baseUrl.IndexOf("\\", System.StringComparison.Ordinal);
				}
			    if(separator >= 0) {
					baseUrl = ByteArrayHelper.SubstringRange(baseUrl, 0, separator + 1);
				}
				relative = ByteArrayHelper.SubstringFrom(relative, 1);
		    }
		    if(!baseUrl.EndsWith("/", System.StringComparison.Ordinal) && !baseUrl.EndsWith("\\", System.StringComparison.Ordinal)) {
				baseUrl += "/";
			}
		      return baseUrl + relative;
		}
		/// <summary>
		/// These callbacks forward parser events to the event sink when one is set, and do nothing
		/// otherwise.
		/// </summary>
		public override void OnStartTag(string source, int code, string text,
			string detail) {
			if (_eventSink != null) {
				_eventSink._d6A(source, code, text);
			}
		}
		public override void OnCharacterData(int code,
			string text) {
			if(_eventSink != null) {
				_eventSink._Hac(code, text);
			}
		}
		public override void OnParseError(int code) {
			if(_eventSink != null) {
				_eventSink._xfC(code);
			}
		}
		public override void OnReadData(int index, long position,
			byte[] data) {
			// The received bytes are kept in _MHc, and the sink gets the value of
			// _pXb[index]._qOB(position) rather than the array itself.
			_MHc = data;
			if(_eventSink != null) {
				_eventSink._cH(index, position, _pXb[index]._qOB(position));
			}
		}
		public override void OnStatusChange(int status) {
			if(_eventSink != null) {
				_eventSink._jTA(status);
			}
		}
		public override void OnMessage(int code,
			string message) {
			if(_eventSink != null) {
				_eventSink._6mB(code, message);
			}
		}
		/// <summary>
		/// Whether the previous character was a space is seeded from the last plain-text character,
		/// so collapsing works across successive calls. Text inside STYLE is dropped from both
		/// buffers when RemoveStyleContent is set. The markers become literal characters in plain
		/// text and entities in HTML. A non-breaking space counts as whitespace, so following
		/// blanks collapse into it.
		/// </summary>
		public void AppendHtmlText(
			string text) {
			string value;
			bool lastWasSpace = false;
			if(_plainText._KGb > 0) {
				char last = ByteArrayHelper._HdC(_plainText, _plainText._KGb - 1);
				if(last == ' ' || last == '\n') {
					lastWasSpace = true;
				}
			}
			if(_removeStyleContent && _inStyle) {
				return;
			}
			value = text;
			for(int i = 0; i < value.Length; i++) {
				char c = value[i];
				switch (c) {
				case LessThanMarker: _plainText._XWc('<');
					lastWasSpace = false;
					_htmlText._LGb("&lt;");
					continue;
				case GreaterThanMarker: _plainText._XWc('>');
					lastWasSpace = false;
					_htmlText._LGb("&gt;");
					continue;
				case AmpersandMarker: _plainText._XWc('&');
					lastWasSpace = false;
					_htmlText._LGb("&amp;");
					continue;
				case NbspMarker: _plainText._XWc(' ');
					lastWasSpace = true;
					_htmlText._LGb("&nbsp;");
					continue;
				case QuoteMarker: _plainText._XWc('"');
					lastWasSpace = false;
					_htmlText._LGb("&quot;");
					continue;
				// HTML keeps every whitespace character. Plain text keeps them verbatim inside
				// PRE; elsewhere a run collapses to one space, so "a \r\n  b" becomes "a b".
				case '\t':
				case '\n':
				case '\r':
				case ' ':
					_htmlText._XWc(c);
					if(_inPre) {
						_plainText._XWc(c);
						lastWasSpace = true;
					} else {
						if(lastWasSpace) {
							continue;
						}
						_plainText._XWc(' ');
						lastWasSpace = true;
					}
					continue;
				default:
					_plainText._XWc(c);
					lastWasSpace = false;
					_htmlText._XWc(c);
					continue;
				}
			}
		}
		public void OnSkippedMarkup(string name, string text) { }
		public void OnIgnoredText(string text) { }
		/// <summary>
		/// Raw text goes into the HTML buffer only. Plain text gets at most one separating space,
		/// so words on either side do not run together.
		/// </summary>
		public void AppendRawText(
			string text) {
			if(_plainText._KGb > 0) {
				char last = ByteArrayHelper._HdC(_plainText, _plainText._KGb - 1);
				if(last != ' ' && last != '\n') {
					_plainText._XWc(' ');
				}
			}
			_htmlText._LGb(text);
		}
		/// <summary>
		/// Only these five entity names are answered. For any other name, result[0] is left as the
		/// caller set it.
		/// </summary>
		public void ResolveEntity(
			string name, string[] result) {
			if (ByteArrayHelper._r8B(name, "lt")) {
				result[0] = LessThanMarker.ToString();
				return;
			}
			if (ByteArrayHelper._r8B(name, "gt")) {
				result[0] = GreaterThanMarker.ToString();
				return;
			}
			if (ByteArrayHelper._r8B(name, "amp")) {
				result[0] = AmpersandMarker.ToString();
				return;
			}
			if (ByteArrayHelper._r8B(name, "nbsp")) {
				result[0] = NbspMarker.ToString();
				return;
			}
			if (ByteArrayHelper._r8B(name, "quot")) {
				result[0] = QuoteMarker.ToString();
				return;
			}
		}
		/// <summary>
		/// Writes the tag and its attributes into the HTML buffer and turns on the PRE or STYLE
		/// flag. Local references are rewritten to cid: values and registered as images or
		/// resources. Plain text then gets a break or an indent for layout tags.
		/// </summary>
		public void WriteStartTag(
			string name, string prefix, string tagName,
			bool isEmpty) {
			_htmlText._LGb("<")._LGb(tagName);
			bool isImg = ByteArrayHelper._r8B(tagName, "IMG");
			bool isLink = ByteArrayHelper._r8B(tagName, "LINK");
			bool isBody = ByteArrayHelper._r8B(tagName, "BODY");
			bool isBase = ByteArrayHelper._r8B(tagName, "BASE");
			if (ByteArrayHelper._r8B(tagName, "PRE")) {
				_inPre = true;
			}
			if (ByteArrayHelper._r8B(tagName, "Style")) {
				_inStyle = true;
			}
			for(int i = 0; i < _parser._1Fc._SiA(); i++) {
				NamespaceEntry attribute = (NamespaceEntry)_parser._1Fc._B6(i);
				string attrName = attribute._c6c();
				string attrValue = attribute._W7c();
				if (attrValue.ToLower(CultureInfo.InvariantCulture).StartsWith("file:///", System.StringComparison.Ordinal)) {
					attrValue = ByteArrayHelper.SubstringFrom(attrValue, 8);
				}
				_htmlText._LGb(" " + attrName);
				if(attrValue.Length > 0) {
					// A value containing "://" is absolute. When the base href contains "://",
					// every relative value except data: URLs is treated as absolute as well, so
					// nothing under it is embedded.
					bool isAbsolute = attrValue.IndexOf("://", System.StringComparison.Ordinal) >= 0;
					if(!isAbsolute && !ByteArrayHelper._P0c(_baseHref) && !attrValue.StartsWith("data:", System.StringComparison.Ordinal)) {
						isAbsolute = _baseHref.IndexOf("://", System.StringComparison.Ordinal) >= 0;
					}
					// If IndexOf finds a double quote past position 0, the value is wrapped in
					// single quotes; otherwise in double quotes.
					char quote = attrValue.IndexOf("\"", System.StringComparison.Ordinal) > 0 ? '\'' : '"';
					_htmlText._LGb("=" + Convert.ToString(quote));
					// When conversion is enabled, an IMG SRC data: URL becomes a cid: reference.
					// If conversion fails, a message is passed to _0X and the quotes stay empty.
					// Other relative sources are combined with the base href and registered as
					// images.
					if(isImg && !isAbsolute && ByteArrayHelper._r8B(attrName, "SRC")) {
						if(attrValue.StartsWith("data:", System.StringComparison.Ordinal)) {
							if(_convertImgDataToCid) {
								string contentId = AddDataImage(attrValue);
								if(ByteArrayHelper._P0c(contentId)) {
									_0X(0, "Failed to convert IMG data to CID: " + attrValue);
								} else {
									_htmlText._LGb("cid:" + contentId);
								}
							} else {
								_htmlText._LGb(attrValue);
							}
						} else {
							_htmlText._LGb("cid:" + GetImageContentId(-1, CombineUrl(_baseHref, attrValue)));
						}
					} else if(isLink && !isAbsolute && ByteArrayHelper._r8B(attrName, "HREF") && attrValue[0] != '/') {
						_htmlText._LGb("cid:" + GetResourceContentId(-1, CombineUrl(_baseHref, attrValue)));
					} else if(isBody && !isAbsolute && ByteArrayHelper._r8B(attrName, "BACKGROUND")) {
						if(IsImageFile(attrValue)) {
							_htmlText._LGb("cid:" + GetImageContentId(-1, CombineUrl(_baseHref, attrValue)));
						} else {
							_htmlText._LGb("cid:" + GetResourceContentId(-1, CombineUrl(_baseHref, attrValue)));
						}
					} else if(isBase && ByteArrayHelper._r8B(attrName, "HREF")) {
						_baseHref = attrValue;
						_htmlText._LGb(attrValue);
					} else {
						// Other attribute values are copied with the markers turned back into
						// entities.
						char[] chars = attrValue.ToCharArray();
						for(int j = 0; j < chars.Length; j++) {
							switch (chars[j]) {
								case LessThanMarker:
									_htmlText._LGb("&lt;");
									break;
								case GreaterThanMarker:
									_htmlText._LGb("&gt;");
									break;
								case AmpersandMarker:
									_htmlText._LGb("&amp;");
									break;
								case NbspMarker:
									_htmlText._LGb("&nbsp;");
									break;
								case QuoteMarker:
									_htmlText._LGb("&quot;");
									break;
								default:
									_htmlText._XWc(chars[j]);
									break;
							}
						}
					}
					_htmlText._XWc(quote);
				}
			}
			_htmlText._LGb(">");
			// P adds a blank line to the plain text, and the block tags listed below add _TRB. TD,
			// TH, LI, DT and DD are indented by two spaces, so LI, DT and DD get both a line break
			// and an indent.
			if (ByteArrayHelper._r8B(tagName, "P")) {
				_plainText._LGb("\r\n\r\n");
			} else if (ByteArrayHelper._r8B(tagName, "BR") ||
				ByteArrayHelper._r8B(tagName, "LI") ||
				ByteArrayHelper._r8B(tagName, "DT") ||
				ByteArrayHelper._r8B(tagName, "DD") ||
				ByteArrayHelper._r8B(tagName, "UL") ||
				ByteArrayHelper._r8B(tagName, "H1") ||
				ByteArrayHelper._r8B(tagName, "H2") ||
				ByteArrayHelper._r8B(tagName, "H3") ||
				ByteArrayHelper._r8B(tagName, "H4") ||
				ByteArrayHelper._r8B(tagName, "H5") ||
				ByteArrayHelper._r8B(tagName, "H6") ||
				ByteArrayHelper._r8B(tagName, "H7") ||
				ByteArrayHelper._r8B(tagName, "H8") ||
				ByteArrayHelper._r8B(tagName, "H9") ||
				ByteArrayHelper._r8B(tagName, "DIV") ||
				ByteArrayHelper._r8B(tagName, "OL") ||
				ByteArrayHelper._r8B(tagName, "TR")) {
				_plainText._LGb(_TRB);
			}
			if (ByteArrayHelper._r8B(tagName, "TD") ||
				ByteArrayHelper._r8B(tagName, "TH") ||
				ByteArrayHelper._r8B(tagName, "LI") ||
				ByteArrayHelper._r8B(tagName, "DT") ||
				ByteArrayHelper._r8B(tagName, "DD")) {
				_plainText._LGb("  ");
			}
		}
		/// <summary>
		/// The first closing PRE or STYLE clears its flag, whatever the nesting. No closing tag is
		/// written for an empty element.
		/// </summary>
		public void WriteEndTag(string name,
			string prefix, string tagName, bool isEmpty) {
			if (ByteArrayHelper._r8B(tagName, "PRE")) {
				_inPre = false;
			}
			if (ByteArrayHelper._r8B(tagName, "Style")) {
				_inStyle = false;
			}
			if (!isEmpty) {
				_htmlText._LGb("</" + tagName + ">");
			}
		}
		public void WriteProcessingInstruction(string text) {
			_htmlText._LGb("<?" + text + ">");
		}
		public void WriteComment(string text) {
			_htmlText._LGb("<!--" + text + "-->");
		}
		/// <summary>
		/// A condition starting with "if" (case-insensitive), or matching "endif" through _r8B, is
		/// written as "&lt;![condition]&gt;". Any other condition is written together with its
		/// content in the "&lt;![ condition [content]]&gt;" form.
		/// </summary>
		public void WriteConditionalComment(string condition,
			string content) {
			if (condition.ToLower(CultureInfo.InvariantCulture).StartsWith("if", System.StringComparison.Ordinal) || ByteArrayHelper._r8B(condition, "endif")) {
				_htmlText._LGb("<![" + condition + "]>");
			} else {
				_htmlText._LGb("<![ " + condition + " [" + content + "]]>");
			}
		}
		public void WriteDocType(string text) {
			_htmlText._LGb("<!" + text + ">");
		}
		/// <summary>
		/// Lower-cases and trims the path, then accepts only the .jpg, .jpeg, .png, .gif and .bmp
		/// endings.
		/// </summary>
		bool IsImageFile(
			string path) {
			path = path.ToLower(CultureInfo.InvariantCulture).Trim();
			if(path.EndsWith(".jpg", System.StringComparison.Ordinal) || path.EndsWith(".bmp", System.StringComparison.Ordinal) || path.EndsWith(".png", System.StringComparison.Ordinal) || path.EndsWith(".gif", System.StringComparison.Ordinal) || path.EndsWith(".jpeg", System.StringComparison.Ordinal)) {
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Holds the name, Content-ID and content type of one embedded item. FindByName matches on the
	/// name, and GetOrAddResource reads and fills the Content-ID. Clone is a shallow
	/// MemberwiseClone.
	/// </summary>
	internal class MimeResource : AsymmetricKeyBase {
		protected internal string Name;
		protected internal string ContentId;
		protected internal string ContentType;
		public MimeResource(): this("", "", "") { }
		public MimeResource(
			string name, string contentId, string contentType) {
			Name = name;
			ContentId = contentId;
			ContentType = contentType;
		}
		public string GetName() { return Name; }
		public string GetContentId() { return ContentId; }
		public string GetContentType() { return ContentType; }
		public void SetName(
		string name) { Name = name; }
		public void SetContentId(
		string contentId) { ContentId = contentId; }
		public void SetContentType(
		string contentType) { ContentType = contentType; }
		public override object Clone() { return MemberwiseClone(); }
	}
}
