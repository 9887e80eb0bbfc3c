/*
 * Runs HTTP uploads and downloads for derived request classes. It adds optional symmetric
 * decryption of downloads, chunked uploads, resumable ranges, progress reporting and header
 * bookkeeping. Setters and ReadConfiguration fill the session fields. StartTransferInternal picks
 * where the response goes: a stream, a decrypting stream, a temporary file or the local file.
 * TransferChunks feeds upload data to OnChunk one fragment at a time, and CompleteTransfer hands
 * the result back, decrypting a temporary file when needed. Every base-class transfer callback
 * passes through UpdateProgress. That method drives a small state machine over the shared progress
 * fields and turns byte counts into Progress events on the owning component.
 */
using System;
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	/// <summary>
	/// Derived classes supply the actual transmission (TransmitData) and the handling of error and
	/// success bodies (HandleErrorBody, DeliverResponse). This class builds the request state
	/// around them.
	/// </summary>
	internal abstract class TransferSession : CoreTransfer {
		public const int StateNone = 0;
		public const int StateOne = 1;
		public const int StateTwo = 2;
		public const int StateThree = 3;
		public const int StateFour = 4;
		public const int StateFive = 5;
		public const string ForwardSlash = "/";
		public const string BackSlash = "\\";
		public const string JsonMimeType = "application/json";
		public const string OctetStreamMimeType = "application/octet-stream";
		public const string XmlMimeType = "application/xml";
		/// <summary>
		/// 10485760 bytes, which is 10 MiB, so a 25 MiB upload is sent as fragments of 10, 10 and 5
		/// MiB.
		/// </summary>
		public const int DefaultFragmentSize = 10485760;
		public const int MinFragmentSize = 1;
		public const int MaxFragmentSize = 2147483647;
		public const string ContentLengthHeader = "Content-Length";
		public const string ContentMd5Header = "Content-MD5";
		public const string ETagHeader = "ETag";
		public const string IfMatchHeader = "If-Match";
		public const string LastModifiedHeader = "Last-Modified";
		public const string LocationHeader = "Location";
		public const string RangeHeader = "Range";
		public const string XMsRangeHeader = "x-ms-range";
		public const int PatchAction = 7;
		public const int MoveAction = 8;
		public const string MarkerTemplate = "<#[|]#>";
		/// <summary>
		/// Codes passed to EngineException; for example, CheckOverwrite throws ErrorOverwriteDenied
		/// and ReadChunk throws ErrorFileAccess or ErrorStreamAccess.
		/// </summary>
		public const int ErrorGeneral = 600;
		public const int ErrorOperationNotAllowed = 601;
		public const int ErrorTransferredRequestRequired = 602;
		public const int ErrorStreamUnsupported = 603;
		public const int ErrorMissingValue = 604;
		public const int ErrorAuxiliary = 605;
		public const int ErrorUserAborted = 606;
		public const int ErrorTransferStopped = 607;
		public const int ErrorOverwriteDenied = 608;
		public const int ErrorResumeEncryptedStream = 609;
		public const int ErrorTempFileRequired = 610;
		public const int ErrorFileAccess = 611;
		public const int ErrorStreamAccess = 612;

		private const int BaseIndex = 0;
		private const int NextIndex = 1;
		private const int NotFound = -1;
		private const int Unknown = -1;
		/// <summary>
		/// Passed by EndTransfer to UpdateProgress in place of a byte count, to mark the end of one
		/// request; UnknownLong (-1) marks "no count available".
		/// </summary>
		private const int TransferFinished = -2;
		/// <summary>
		/// Values of progressState: 0 means idle, 1 and 2 follow direction 0 and 3 and 4 follow
		/// direction 1. BeginProgress and StartProgress use other constants with these same values
		/// (OptionFirst, StateThree), and UpdateProgress uses literals.
		/// </summary>
		private const int ProgressIdle = 0;
		private const int ProgressUploadReady = 1;
		private const int ProgressUploading = 2;
		private const int ProgressDownloadReady = 3;
		private const int ProgressDownloading = 4;
		public const int OptionNone = 0;
		public const int OptionFirst = 1;
		public const int OptionSecond = 2;
		public const long UnknownLong = -1;

		public const string CompParameter = "comp";
		public const string DelimiterParameter = "delimiter";
		public const string DescriptionParameter = "description";
		public const string FieldsParameter = "fields";
		public const string FileParameter = "file";
		public const string FolderParameter = "folder";
		public const string IdParameter = "id";
		public const string LimitParameter = "limit";
		public const string MarkerParameter = "marker";
		public const string MaxResultsParameter = "maxresults";
		public const string NameParameter = "name";
		public const string OffsetParameter = "offset";
		public const string OpParameter = "op";
		public const string PathParameter = "path";
		public const string PrefixParameter = "prefix";
		public const string QueryParameter = "query";
		public const string RecursiveParameter = "recursive";
		public const string ResTypeParameter = "restype";
		public const string TypeParameter = "type";

		public const long MaxFileSize = 5368709120L;

		public const string JsonIdPath = "/json/id";

		protected internal bool	AccumulatePages;
		private bool allowTransferEventOnly;
		protected internal long TransferredDataLimit;
		/// <summary>
		/// Index into the cipher choices; SetEncryptionAlgorithm only allows 0 to 12, the same
		/// range that CreateDecryptorTransform maps.
		/// </summary>
		protected internal int EncryptionAlgorithm;
		protected internal int FragmentSize;
		protected internal bool Overwrite;
		protected internal bool ProgressAbsolute;
		protected internal int ProgressStep;
		/// <summary>
		/// Byte offset where an upload or ranged download resumes; TransferChunks resets it to 0
		/// after a finished upload.
		/// </summary>
		protected internal long	StartByte;
		protected internal bool	UsePlatformHash;
		protected internal bool	FireEventsEnabled;
			
		/// <summary>
		/// Only set when the owner implements IAsyncComponent; every event forwarder below does
		/// nothing when it is null.
		/// </summary>
		private IAsyncComponent component;

		/// <summary>
		/// DownloadStream and UploadStream are kept exclusive with LocalFile: setting either to
		/// non-null clears LocalFile, and setting a non-empty LocalFile nulls both streams.
		/// </summary>
		protected internal SharedCore.StreamAdapter DownloadStream;
		protected internal SharedCore.StreamAdapter UploadStream;
		protected internal bool DebugLogging;

		/// <summary>
		/// Path of the file that holds still-encrypted download bytes until CompleteTransfer
		/// decrypts it; it is filled automatically unless the download is a resume.
		/// </summary>
		protected internal TextBuffer DownloadTempFileBuffer = new TextBuffer();
		protected internal TextBuffer EncryptionIvBuffer = new TextBuffer();
		protected internal TextBuffer EncryptionKeyBuffer = new TextBuffer();
		protected internal TextBuffer EncryptionPlainBuffer = new TextBuffer();
		protected internal LocalFileSpec LocalFile = new LocalFileSpec();
		protected internal TextBuffer RangeBuffer = new TextBuffer();
		protected internal TextBuffer RawRequestBuffer = new TextBuffer();
		protected internal TextBuffer RawResponseBuffer = new TextBuffer();
		protected internal TextBuffer TempPathBuffer = new TextBuffer();
		protected internal SharedCore.ObjectList RequestHeaders = new SharedCore.ObjectList();
		protected internal SharedCore.ObjectList OptionalHeaders = new SharedCore.ObjectList();
		protected internal TextBuffer ScratchBuffer = new TextBuffer();

		/// <summary>
		/// Chunk counters, recomputed by TransferChunks for each upload and zeroed again at its
		/// end.
		/// </summary>
		private int totalChunks;
		private int currentChunk;
		/// <summary>
		/// Set by Interrupt and consumed once by ThrowIfInterrupted, which clears it before
		/// throwing.
		/// </summary>
		private bool interruptRequested;
		protected internal bool DisableResume;

		/// <summary>
		/// Progress fields shared by StartProgress, BeginProgress, UpdateProgress, ComputePercent
		/// and EndProgress; progressDepth lets BeginProgress calls nest so that only the outermost
		/// one resets the counters.
		/// </summary>
		private int progressState;
		private long progressBase;
		private int lastPercent;
		private long progressCurrent;
		private int progressDepth;
		private long progressTotal;

		protected internal abstract void TransmitData(string url, int method, byte[] data, int length, bool readResponse);

		protected internal abstract void HandleErrorBody(TextBuffer body);

		protected internal abstract void DeliverResponse(TextBuffer body);

		/// <summary>
		/// The owner is kept as the event sink only when it implements IAsyncComponent, and then
		/// all fields get their defaults from Initialize.
		/// </summary>
		public TransferSession(object owner, object context) : base(owner, context) {
			if (owner is IAsyncComponent) {
				component = (IAsyncComponent) owner;
			}
			Initialize();
		}
			
		/// <summary>
		/// Shared by the constructor and Reset, so every default here applies again after each
		/// Reset.
		/// </summary>
		private void Initialize() {
			AccumulatePages = true;
			DebugLogging = false;

			DownloadStream = null;
			TransferredDataLimit = 0L;
			EncryptionAlgorithm = 0;
			totalChunks = 0;
			currentChunk = 0;

			FragmentSize = DefaultFragmentSize;
			interruptRequested = false;
			Overwrite = false;
			ProgressAbsolute = true;

			progressDepth = 0;
			ProgressStep = 1;
			DisableResume = false;
			StartByte = 0L;
			UploadStream = null;
			UsePlatformHash = true;
			FireEventsEnabled = false;

			// Runs with progressDepth already 0; EndProgress lowers it to -1 and clamps it back to
			// 0 while resetting the counters and setting lastPercent to -1.
			ResetProgressState();
			ClearLogBuffers();

			ApplyDefaults(DefaultSettings);

			DownloadTempFileBuffer.Clear();
			EncryptionIvBuffer.Clear();
			EncryptionKeyBuffer.Clear();
			EncryptionPlainBuffer.Clear();
			LocalFile.Clear();
			RequestHeaders.Clear();
			OptionalHeaders.Clear();
			RangeBuffer.Clear();
			ScratchBuffer.Clear();
			TempPathBuffer.Clear();

			// The base configuration turns AlwaysFireStartTransfer on, while the local
			// AllowTransferEventOnly flag is reset to false.
			Config("AlwaysFireStartTransfer=True");
            allowTransferEventOnly = false;

			EncodingHelper.SetDefaultEncoding("utf-8");
			EncodingHelper.SetDefaultDecoding("utf-8");
		}

		public int GetEncryptionAlgorithm() {
			return EncryptionAlgorithm;
		}

		/// <summary>
		/// Accepts 0 to 12 inclusive, matching the cases in CreateDecryptorTransform; any other
		/// value throws code 202 and leaves the current algorithm in place.
		/// </summary>
		public void SetEncryptionAlgorithm(int algorithm) {
			if (algorithm < 0 || algorithm > 12) {
				throw new EngineException(202, "Invalid encryption algorithm.");
			}
			EncryptionAlgorithm = algorithm;
		}

		public string GetEncryptionIV() {
			return EncryptionIvBuffer.ToText();
		}

		public void SetEncryptionIV(string value) {
			EncryptionIvBuffer.Set(value);
		}

		public string GetEncryptionKey() {
			return EncryptionKeyBuffer.ToText();
		}

		public void SetEncryptionKey(string value) {
			EncryptionKeyBuffer.Set(value);
		}

		public string GetEncryptionData() {
			return EncryptionPlainBuffer.ToText();
		}

		public void SetEncryptionData(string value) {
			EncryptionPlainBuffer.Set(value);
		}

		public int GetFragmentSize() {
			return FragmentSize;
		}

		/// <summary>
		/// Validated before assignment, so an invalid value such as 0 throws and keeps the previous
		/// size.
		/// </summary>
		public void SetFragmentSize(int size) {
			if (size < 1 || size > MaxFragmentSize) {
				throw new EngineException(202, "Valid values for FragmentSize are 1 to 2147483647, inclusive.");
			}
			FragmentSize = size;
		}

		public string GetLocalFilePath() {
			return GetLocalFileText();
		}

		/// <summary>
		/// Only a non-empty path drops the download and upload streams; an empty path leaves any
		/// configured stream in place.
		/// </summary>
		public void SetLocalFilePath(string path) {
			LocalFile.SetPath(path);
			if (LocalFile.Length() != 0) {
				SetDownloadStream(null);
				SetUploadStream(null);
			}
		}

		public string GetLocalFileText() {
			return LocalFile.GetPath();
		}

		public LocalFileSpec GetLocalFileSpec() {
			return LocalFile;
		}

		/// <summary>
		/// Same rule as SetLocalFilePath, but the whole spec is copied into the existing LocalFile
		/// object rather than replacing the reference.
		/// </summary>
		public void SetLocalFileSpec(LocalFileSpec spec) {
			LocalFile.CopyFrom(spec);
			if (LocalFile.Length() != 0) {
				SetDownloadStream(null);
				SetUploadStream(null);
			}
		}

		protected internal virtual void OnLocalFileChanged(LocalFileSpec spec) {
		}

		public bool GetOverwrite() {
			return Overwrite;
		}

		public void SetOverwrite(bool value) {
			Overwrite = value;
		}

		public int GetProgressStep() {
			return ProgressStep;
		}

		/// <summary>
		/// A step of 0 makes ReportProgress fire on every update, and a step of 99 fires only at 0
		/// percent, at 100 percent, or when the percentage is unknown.
		/// </summary>
		public void SetProgressStep(int step) {
			if (step < 0 || step > 99) {
				throw new EngineException(202, "Valid values for ProgressStep are 0 to 99, inclusive.");
			}
			ProgressStep = step;
		}

		public long GetStartByte() {
			return StartByte;
		}

		/// <summary>
		/// Negative values are clamped to 0, so SetStartByte(-5) behaves like SetStartByte(0).
		/// </summary>
		public void SetStartByte(long value) {
			StartByte = (value < 0L) ? 0L : value;
		}

		public bool GetFireEvents() {
			return FireEventsEnabled;
		}

		public void SetFireEvents(bool value) {
			FireEventsEnabled = value;
		}

		/// <summary>
		/// The base reset runs first, then the resume position is zeroed, then Initialize restores
		/// every field in this class.
		/// </summary>
		public override void Reset() {
			base.Reset();
			SetResumePosition(0);
			this.Initialize();
		}
            
        /// <summary>
        /// Each recognised name either returns the current value as text when the request is a
        /// query, or parses and stores the new value and returns "". Unrecognised names go to the
        /// base class.
        /// </summary>
        protected internal override string ReadConfiguration(ArgumentReader request) {
            if (request.Is("AccumulatePages")) {
                if (request.IsQuery()) {
                    return (!AccumulatePages) ? "False" : "True";
                }
                AccumulatePages = request.GetBool();
            } else if (request.Is("AllowTransferEventOnly")) {
                if (request.IsQuery()) {
                    return (!allowTransferEventOnly) ? "False" : "True";
                }
                allowTransferEventOnly = request.GetBool();
            } else if (request.Is("DownloadTempFile")) {
                if (request.IsQuery()) {
                    return DownloadTempFileBuffer.ToText();
                }
                DownloadTempFileBuffer.Set(request.GetString());
            } else if (request.Is("EncryptionIV")) {
                if (request.IsQuery()) {
                    return this.GetEncryptionIV();
                }
                this.SetEncryptionIV(request.GetString());
            } else if (request.Is("EncryptionKey")) {
                if (request.IsQuery()) {
                    return this.GetEncryptionKey();
                }
                this.SetEncryptionKey(request.GetString());
            } else if (request.Is("FragmentSize")) {
                if (request.IsQuery()) {
                    return (this.GetFragmentSize() + "");
                }
                this.SetFragmentSize(request.GetInt());
            } else if (request.Is("Interrupt")) {
                if (request.IsQuery()) {
                    base.Interrupt();
                }
            } else if (request.Is("ProgressAbsolute")) {
                if (request.IsQuery()) {
                    return (!ProgressAbsolute) ? "False" : "True";
                }
                ProgressAbsolute = request.GetBool();
            } else if (request.Is("ProgressStep")) {
                if (request.IsQuery()) {
                    return (this.GetProgressStep() + "");
                }
                this.SetProgressStep(request.GetInt());
            } else if ((request.Is("RawRequest")) || (request.Is("FullRequest"))) {
                if (!IsTransferredRequestOn()) {
                    throw new EngineException(ErrorTransferredRequestRequired, "You must set TransferredRequest to On first.");
                }
                if (request.IsQuery()) {
                    return this.RawRequestBuffer.ToText();
                }
            } else if ((request.Is("RawResponse")) || (request.Is("FullResponse"))) {
                if (!IsTransferredRequestOn()) {
                    throw new EngineException(ErrorTransferredRequestRequired, "You must set TransferredRequest to On first.");
                }
                if (request.IsQuery()) {
                    return this.RawResponseBuffer.ToText();
                }
            } else if (request.Is("TempPath")) {
                if (request.IsQuery()) {
                    return TempPathBuffer.ToText();
                }
                TempPathBuffer.Set(request.GetString());
            } else if (request.Is("TransferredDataLimit")) {
                if (request.IsQuery()) {
                    return (TransferredDataLimit + "");
                }
                this.TransferredDataLimit = request.GetLong();
            } else if (request.Is("UsePlatformHash")) {
                if (request.IsQuery()) {
                    return (!UsePlatformHash) ? "False" : "True";
                }
                UsePlatformHash = request.GetBool();
            } else {
                return base.ReadConfiguration(request);
            }
            return "";
		}

		/// <summary>
		/// Sets the local flag before forwarding, so ThrowIfInterrupted also sees the interrupt at
		/// its next check.
		/// </summary>
		public override void Interrupt() {
			interruptRequested = true;
			base.Interrupt();
		}

		
		public void SetDownloadStream(SharedCore.StreamAdapter stream) {
			DownloadStream = stream;
			if (DownloadStream != null) {
				LocalFile.Clear();
			}
		}

		public void SetUploadStream(SharedCore.StreamAdapter stream) {
			UploadStream = stream;
			if (UploadStream != null) {
				LocalFile.Clear();
			}
		}

		protected internal void ThrowIfInterrupted() {
			if (interruptRequested) {
				interruptRequested = false;
				throw new EngineException(InterruptedErrorCode, "Interrupted.");
			}
		}

		/// <summary>
		/// Maps a method name, compared without regard to case, to the numeric action used
		/// throughout; 4 has no name, and an unknown name returns defaultValue. For example,
		/// "patch" gives 7.
		/// </summary>
		protected internal int ParseHttpMethod(string method, int defaultValue) {
			if (CompareIgnoreCase("GET", method) == 0) {
				return 1;
			} else if (CompareIgnoreCase("POST", method) == 0) {
				return 2;
			} else if (CompareIgnoreCase("HEAD", method) == 0) {
				return 3;
			} else if (CompareIgnoreCase("PUT", method) == 0) {
				return 5;
			} else if (CompareIgnoreCase("DELETE", method) == 0) {
				return 6;
			} else if (CompareIgnoreCase("PATCH", method) == 0) {
				return 7;
			} else if (CompareIgnoreCase("MOVE", method) == 0) {
				return 8;
			} else {
				return defaultValue;
			}
		}

		/// <summary>
		/// Inverse of ParseHttpMethod for codes 1, 2, 3, 5, 6, 7 and 8; any other code, including
		/// 4, throws code 202.
		/// </summary>
		protected internal void WriteHttpMethod(int method, TextBuffer output) {
			switch (method) {
				case 1:
					output.Set("GET");
					break;
				case 2:
					output.Set("POST");
					break;
				case 3:
					output.Set("HEAD");
					break;
				case 5:
					output.Set("PUT");
					break;
				case 6:
					output.Set("DELETE");
					break;
				case 7:
					output.Set("PATCH");
					break;
				case 8:
					output.Set("MOVE");
					break;
				default:
					throw new EngineException(202, "Invalid HTTP action.");
			}
		}

		protected internal bool IsProgressActive() {
			return progressState != 0;
		}

		/// <summary>
		/// A null stream or a negative position is ignored without error; only IOException is
		/// turned into ErrorStreamAccess.
		/// </summary>
		protected internal void SeekUploadStream(long position) {
			if (UploadStream == null || position < 0) {
				return;
			}
			try {
				UploadStream.BaseStream.Seek(position, System.IO.SeekOrigin.Begin);
			} catch (System.IO.IOException ex) {
				throw new EngineException(ErrorStreamAccess, EngineException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Returns -1 when there is no upload stream, but throws when a stream exists and cannot
		/// seek.
		/// </summary>
		protected internal long GetUploadStreamPosition() {
			if (UploadStream == null) {
				return UnknownLong;
			}
			if (!UploadStream.CanSeek()) {
				throw new EngineException(ErrorStreamAccess, "Upload stream must support seeking.");
			}
			return UploadStream.BaseStream.Position;
		}

		protected internal void PositionForResume(bool resume) {
			SetResumePosition((resume) ? TransferredDataLimit : 0);
		}

		/// <summary>
		/// Any one of the password, IV or key being non-empty turns on decryption in
		/// StartTransferInternal, ResumeOrRestart and CompleteTransfer.
		/// </summary>
		protected internal bool HasPendingData() {
			return EncryptionPlainBuffer.Length() > 0 || EncryptionIvBuffer.Length() > 0 || EncryptionKeyBuffer.Length() > 0;
		}

		/// <summary>
		/// Encrypts from a stream, from data or from the local file into path, or decrypts path
		/// into the local file or into data. Decrypting with no local file writes the output into
		/// data, so data must then be non-null.
		/// </summary>
		protected internal void ProcessCrypto(string path, bool encrypt, ByteBuffer data, SharedCore.StreamAdapter stream) {
			if (data == null && LengthOf(this.GetLocalFileText()) == 0) {
				throw new EngineException(ErrorNoInput, "Must provide either a file or data to encrypt/decrypt.");
			}
			
			SymmetricCipherTransform cipher = new SymmetricCipherTransform(null, Context);
			if (encrypt) {
				cipher.SetOverwrite(true);
				cipher.SetOutputFile(path);
				if (stream != null) {
					cipher.SetCloseInputStream(ShouldCloseStream());
					cipher.SetInputStream(stream);
				} else if (data != null && data.Length() > 0) {
					cipher.SetInputBytes(data.ToArray());
				} else {
					cipher.SetInputFile(this.GetLocalFileText());
				}
			} else {
				cipher.SetInputFile(path);
				if (LengthOf(this.GetLocalFileText()) > 0) {
					cipher.SetOverwrite(this.GetOverwrite());
					cipher.SetOutputFile(this.GetLocalFileText());
				}
			}
			cipher.SetAlgorithmId(EncryptionAlgorithm);

			// A non-empty password wins; otherwise the key and IV are hashed each on their own,
			// even if only one of them was set.
			if (EncryptionPlainBuffer.Length() > 0) {
				cipher.SetPassword(EncryptionPlainBuffer.ToText());
			} else {
				TextBuffer iv = new TextBuffer();
				TextBuffer key = new TextBuffer();
				HashKeyToBuffer(EncryptionIvBuffer.ToBytes(), iv);
				HashKeyToBuffer(EncryptionKeyBuffer.ToBytes(), key);
				cipher.SetIV(iv.ToBytes());
				cipher.SetKey(key.ToBytes());
			}

			if (encrypt) {
				cipher.Encrypt();
			} else {
				cipher.Decrypt();
				if (LengthOf(this.GetLocalFileText()) == 0) {
					data.Set(cipher.GetOutputBytes());
				}
			}
		}

		/// <summary>
		/// A decrypting wrapper that the session does not close itself is flushed here, so its last
		/// block is written out; failures become code 2801.
		/// </summary>
		private void FinishDecryptingStream(SharedCore.StreamAdapter stream) {
			if (stream != null && stream is EncryptingStream && !ShouldCloseStream()) {
				try {
					((EncryptingStream) stream).Flush();
				} catch (System.Exception ex) {
					throw new EngineException(ex, 2801, "Error during decryption.");
				}
			}
		}

		/// <summary>
		/// Builds the decryptor for the current algorithm from the key and IV chosen by
		/// DeriveKeyAndIv. Under the FIPS policy only algorithms 0 and 8 are supported, and any
		/// failure there is rethrown with only its message.
		/// </summary>
		protected internal System.Security.Cryptography.ICryptoTransform CreateDecryptorTransform() {
			TextBuffer key = new TextBuffer();
			TextBuffer iv = new TextBuffer();
			DeriveKeyAndIv(key, iv);

			if (FipsPolicy.Enabled) {
				try {
					if (EncryptionAlgorithm == 0) {
						System.Security.Cryptography.SymmetricAlgorithm aes = CryptoProviderFactory.Create("AES");
						CryptoProviderFactory.SetCipherMode(aes, System.Security.Cryptography.CipherMode.CBC);
						CryptoProviderFactory.SetPadding(aes, System.Security.Cryptography.PaddingMode.PKCS7);
						aes.FeedbackSize = 128;
						return aes.CreateDecryptor(key.ToBytes(), iv.ToBytes());
					} else if (EncryptionAlgorithm == 8) {
						System.Security.Cryptography.SymmetricAlgorithm tripleDes = CryptoProviderFactory.Create("tripledes");
						CryptoProviderFactory.SetCipherMode(tripleDes, System.Security.Cryptography.CipherMode.CBC);
						CryptoProviderFactory.SetPadding(tripleDes, System.Security.Cryptography.PaddingMode.PKCS7);
						tripleDes.FeedbackSize = 64;
						return tripleDes.CreateDecryptor(key.ToBytes(), iv.ToBytes());
					} else {
						throw new EngineException("FIPS does not support this algorithm.");
					}
				} catch (System.Exception ex) {
					throw new EngineException(ex.Message);
				}
			} else {
				if (EncryptionAlgorithm == 0) {
					// Outside FIPS each algorithm id from 0 to 12 has its own transform class, all
					// in CBC mode with PKCS7 padding; the last argument is the feedback size in
					// bits where one is given.
					return new AesCbcDecryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 128);
				} else if (EncryptionAlgorithm == 1) {
					return new Block64DecryptorA(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 2) {
					return new Block64DecryptorB(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 3) {
					return new Block64DecryptorC(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 4) {
					return new Block64DecryptorD(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 5) {
					return new Block64DecryptorE(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 6) {
					return new StreamlessDecryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
				} else if (EncryptionAlgorithm == 7) {
					return new Block64DecryptorF(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 8) {
					return new TripleDesDecryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
				} else if (EncryptionAlgorithm == 9) {
					return new Block128Decryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 128);
				} else if (EncryptionAlgorithm == 10) {
					return new Block128Decryptor16(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 16, 128);
				} else if (EncryptionAlgorithm == 11) {
					return new Block0Decryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 0);
				} else if (EncryptionAlgorithm == 12) {
					try {
						return new KeyedBlockDecryptor(key.ToBytes(), iv.ToBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 0, 20, 1);
					} catch (CryptoFailure ex) {
						throw new EngineException(2801, EngineException.GetMessage(ex));
					}
				} else {
					throw new EngineException(2801, "Error when creating decryptor.");
				}
			}
		}

		/// <summary>
		/// Unlike ProcessCrypto, hashed key material is used only when both key and IV are set.
		/// Otherwise key and IV are derived from the password, with the key length set to
		/// GetKeySize()/8 bytes (a key size of 256 gives 32 bytes) and the IV length taken from the
		/// cipher's block size.
		/// </summary>
		protected internal void DeriveKeyAndIv(TextBuffer key, TextBuffer iv) {
			KeyDeriver deriver = new KeyDeriver();
			byte[] keyBytes = null;
			byte[] ivBytes = null;
			
			if (EncryptionKeyBuffer.Length() > 0 && EncryptionIvBuffer.Length() > 0) {
				HashKeyToBuffer(EncryptionKeyBuffer.ToBytes(), key);
				HashKeyToBuffer(EncryptionIvBuffer.ToBytes(), iv);
				return;
			}

			SymmetricCipherTransform cipher = new SymmetricCipherTransform(null, Context);
			cipher.SetAlgorithmId(EncryptionAlgorithm);
			keyBytes = new byte[cipher.GetKeySize() / 8];
			ivBytes = new byte[cipher.GetIvLength(cipher.GetBlockSize())];
			deriver.SetPassword(EncryptionPlainBuffer.ToText());
			try {
				deriver.Derive(10, keyBytes, ivBytes, false);
				key.SetBytes(keyBytes);
				iv.SetBytes(ivBytes);
			} catch (System.Exception) {
				throw new EngineException(2801, "Error when generating Key and IV.");
			}
		}

		/// <summary>
		/// Fills output with the hash of input computed by Md5Hasher, taken as raw bytes because
		/// output encoding is turned off.
		/// </summary>
		protected internal void HashKeyToBuffer(byte[] input, TextBuffer output) {
			Md5Hasher hasher = new Md5Hasher(null, Context);
			hasher.SetEncodeOutput(false);
			hasher.SetInput(input);
			hasher.SetAlgorithm(8);
			try {
				hasher.Compute();
			} catch (EngineException) {
				output.SetBytes(FipsPolicy.EmptyBytes);
			}
			output.SetBytes(hasher.GetHash());
		}

		/// <summary>
		/// When the response content length recorded at TransferInfo[1] is 0, an empty file is
		/// created at the local path, so a zero-byte download still leaves a file.
		/// </summary>
		protected internal void DeleteEmptyLocalFile() {
			if (TransferInfo[1].ContentLength == 0L) {
				try {
					new SharedCore.FileHandle(GetLocalFileText()).CreateEmpty();
				} catch (System.IO.IOException ex) {
					throw new EngineException(ErrorFileAccess, EngineException.GetMessage(ex));
				}
			}
		}

		/// <summary>
		/// Best-effort delete: an empty path is skipped and every exception is swallowed, so
		/// cleanup never hides the original result.
		/// </summary>
		protected internal void DeleteFileQuietly(string path) {
			if (path == null || path.Length == 0) {
				return;
			}
			try {
				new SharedCore.FileHandle(path).Delete();
			} catch (System.Exception) {
			}
		}

		/// <summary>
		/// Creates a temporary file under the TempPath setting and stores its full path in output.
		/// </summary>
		protected internal void ReadTempPath(TextBuffer output) {
			string path = SharedCore.FileHandle.CreateTempFile(TempPathBuffer.ToText()).GetFullPath();
			output.Set(path);
		}

		protected internal long GetFileLength(string path) {
			if (LengthOf(path) > 0) {
				return new SharedCore.FileHandle(path).Length;
			}
			return 0L;
		}

		/// <summary>
		/// For a stream this is the bytes left from its current position, while for a local file it
		/// is the whole file length regardless of StartByte. When neither is set, data must be
		/// non-null.
		/// </summary>
		protected internal long GetRemainingLength(ByteBuffer data) {
			if (UploadStream != null) {
				return UploadStream.BaseStream.Length - UploadStream.BaseStream.Position;
			} else if (LocalFile.Length() != 0) {
				return new SharedCore.FileHandle(GetLocalFileText()).Length;
			} else if (data.Length() != 0) {
				return data.Length();
			} else {
				return 0L;
			}
		}

		protected internal void ValidateLocalFileReadable() {
			if (LocalFile.Length() > 0) {
				if (!new SharedCore.FileHandle(GetLocalFileText()).Exists()) {
					throw new EngineException(ErrorFileAccess, "Cannot open file \"" + GetLocalFileText() + "\" for reading.");
				}
			}
		}

		/// <summary>
		/// Throws only when the local file exists, Overwrite is false, StartByte is 0 and the
		/// request is not a resume. For example, an existing file with Range "100-" does not throw,
		/// because the download will append.
		/// </summary>
		protected internal void CheckOverwrite() {
			if (LocalFile.Length() > 0) {
				bool exists = new SharedCore.FileHandle(GetLocalFileText()).Exists();
				// The single & binds tighter than &&, so this reads as (!Overwrite and exists) and
				// StartByte == 0.
				if (!Overwrite & exists && StartByte == 0L) {
					if (DisableResume || RangeBuffer.Length() == 0 || RangeBuffer.StartsWith("0-")) {
						throw new EngineException(ErrorOverwriteDenied, "LocalFile exists and Overwrite is set to False.");
					}
				}
			}
		}

		/// <summary>
		/// Builds the Range header value from StartByte and the Range text. With StartByte 50 and
		/// Range "100-200", first = 150 and last = 200, giving "bytes=150-200". With StartByte 10
		/// and no Range, it gives "bytes=10-". With StartByte 0 and Range "5-9", it gives
		/// "bytes=5-9". With StartByte 0 and no Range, header is left empty.
		/// </summary>
		protected internal void BuildRangeHeader(TextBuffer header) {
			header.Clear();
			if (StartByte <= 0L && RangeBuffer.Length() > 0) {
				header.Set("bytes=");
				header.Append(RangeBuffer.ToText());
			} else if (StartByte > 0L) {
				long first = StartByte;
				long last = -1;
				if (RangeBuffer.Length() > 0) {
					int dash = RangeBuffer.IndexOfChar('-');
					// A dash at position 0 or a missing dash throws, so ranges such as "-500" are
					// rejected when StartByte is set.
					if (dash <= 0) {
						throw new EngineException(202, "The Range property's value is not formatted correctly.");
					}
					header.CopyFrom(RangeBuffer);
					header.Slice(0, dash);
					first += header.ToLong();
					if (RangeBuffer.Length() > dash + 1) {
						header.Set(RangeBuffer.Substring(dash + 1));
						last = header.ToLong();
						// The shifted start must stay below the range end; StartByte 150 with
						// Range "0-100" gives first = 150 >= 100 and throws.
						if (first >= last) {
							throw new EngineException(202, "The StartByte property must be less than the size of the byte range specified by the Range property.");
						}
					}
				}

				header.Set("bytes=");
				header.AppendLong(first);
				header.AppendChar('-');
				if (last > -1) {
					header.AppendLong(last);
				}
			}
		}

		/// <summary>
		/// A download counts as a resume when StartByte is positive or an enabled Range does not
		/// start at "0-". Plain downloads then append to the local file, and encrypted ones append
		/// to the temporary file, because the decryptor cannot resume into a stream.
		/// </summary>
		protected internal void ResumeOrRestart(bool decrypt) {
			if (StartByte > 0L || (!DisableResume && RangeBuffer.Length() > 0 && !RangeBuffer.StartsWith("0-"))) {
				if (!decrypt || !HasPendingData()) {
					if (LocalFile.Length() > 0) {
						SetAppendMode(true);
					}
				} else {
					if (DownloadStream != null) {
						throw new EngineException(ErrorResumeEncryptedStream, "Resuming a download of an encrypted file to a stream is not supported.");
					}
					if (DownloadTempFileBuffer.Length() > 0) {
						SetAppendMode(true);
					}
				}
			}
		}

		protected internal void StartTransfer(bool decrypt) {
			StartTransferAt(decrypt, UnknownLong);
		}

		protected internal void StartTransferAt(bool decrypt, long total) {
			StartTransferInternal(decrypt, total, true);
		}

		/// <summary>
		/// Chooses the response destination before progress starts. For a decrypted download it is
		/// a decrypting wrapper around the stream, or the temporary file; otherwise it is the raw
		/// stream or the local file. With no destination the base defaults are kept.
		/// </summary>
		protected internal void StartTransferInternal(bool decrypt, long total, bool startProgress) {
			if (DownloadStream == null && LocalFile.Length() > 0) {
				CheckOverwrite();
			}

			PositionForResume(true);
			if (decrypt && HasPendingData()) {
				if (DownloadStream != null) {
					base.SetOutputStream(new EncryptingStream(DownloadStream, CreateDecryptorTransform()));
				} else {
					// A resumed encrypted download must reuse a temporary file set by the caller,
					// since a fresh temporary file would not hold the earlier bytes.
					if (DownloadTempFileBuffer.Length() == 0) {
						if (StartByte > 0L || (!DisableResume && RangeBuffer.Length() > 0 && !RangeBuffer.StartsWith("0-"))) {
							throw new EngineException(ErrorTempFileRequired, "DownloadTempFile must be specified when resuming download of an encrypted file.");
						}
						ReadTempPath(DownloadTempFileBuffer);
					}
					base.SetOutputFile(DownloadTempFileBuffer.ToText());
				}
			} else if (DownloadStream != null) {
				base.SetOutputStream(DownloadStream);
			} else if (LocalFile.Length() > 0) {
				base.SetOutputFile(GetLocalFilePath());
			}

			if (startProgress) {
				StartProgress(total);
			}
		}

		/// <summary>
		/// Undoes StartTransferInternal: progress is reset, append mode is turned off, the resume
		/// position is zeroed and headers and streams are cleared.
		/// </summary>
		protected internal void ResetTransfer() {
			this.ResetProgressState();
			SetAppendMode(false);
			PositionForResume(false);
			ClearSession();
		}

		/// <summary>
		/// When the response was not written to a temporary file or a stream, the body goes into
		/// data, or a zero-length local file is created. A temporary file is then decrypted to its
		/// final place and deleted.
		/// </summary>
		protected internal void CompleteTransfer(ByteBuffer data, bool decrypt) {
			if (!decrypt || DownloadTempFileBuffer.Length() == 0) {
				if (DownloadStream == null) {
					if (LocalFile.Length() == 0) {
						WriteResponseTo(data);
					} else {
						DeleteEmptyLocalFile();
					}
				}
			}

			if (decrypt && DownloadTempFileBuffer.Length() > 0) {
				ProcessCrypto(DownloadTempFileBuffer.ToText(), false, data, null);
				DeleteFileQuietly(DownloadTempFileBuffer.ToText());
				DownloadTempFileBuffer.Clear();
			}
		}

		/// <summary>
		/// Sets the upload source in this order: an explicit path, then UploadStream, then
		/// LocalFile. Returns true only when none of them exists, meaning the caller must send
		/// in-memory data.
		/// </summary>
		protected internal bool ResolveTarget(string path) {
			if (LengthOf(path) > 0) {
				SetInputFile(path);
			} else if (UploadStream != null) {
				base.SetInputStream(UploadStream);
			} else if (LocalFile.Length() > 0) {
				SetInputFile(GetLocalFileText());
			} else {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fills chunk with min(FragmentSize, total - StartByte) bytes starting at StartByte. With
		/// total 25 MiB, StartByte 20 MiB and the default fragment size, that is 5 MiB.
		/// </summary>
		private void ReadChunk(SharedCore.StreamAdapter source, ByteBuffer data, bool fromFile, long total, ByteBuffer chunk) {
			int size = (int) ((total - StartByte > FragmentSize) ? FragmentSize : total - StartByte);
			// File and stream sources are read until the chunk is full, because a single Read may
			// return fewer bytes; a read of 0 before that is treated as an I/O failure.
			if (UploadStream != null | fromFile) {
				chunk.SetLength(size);
				int remaining = size;
				while (remaining > 0) {
					try {
						int read = source.Read(chunk.GetBuffer(), size - remaining, remaining);
						if (read <= 0) {
							throw new System.IO.EndOfStreamException("Unexpected end of data.");
						}
						remaining -= read;
					} catch (System.IO.IOException ex) {
						chunk.Clear();
						if (fromFile) {
							throw new EngineException(ErrorFileAccess, "Error when reading file: " + EngineException.GetMessage(ex));
						}
						throw new EngineException(ErrorStreamAccess, "Error when reading stream: " + EngineException.GetMessage(ex));
					}
				}
			} else {
				// In-memory data is referenced from offset StartByte without reading; the cast
				// limits this path to offsets up to int.MaxValue.
				chunk.Assign(data.GetFrom((int) StartByte), size);
			}
		}

		/// <summary>
		/// Uploads total bytes fragment by fragment through OnChunk, starting at StartByte. A total
		/// of 0 fires Progress at 0 and 100 percent and returns without opening anything.
		/// </summary>
		protected internal void TransferChunks(long total, ByteBuffer data, string path) {
			if (total == 0L) {
				try {
					this.FireProgress(0, 0L, 0L, 0);
				} catch (System.Exception) {
				}
				try {
					this.FireProgress(0, 0L, 0L, 100);
				} catch (System.Exception) {
				}
				return;
			}

			bool fromFile = false;
			SharedCore.FileDataSource file = null;
			// An explicit path or the local file is used as the source only when there is no
			// upload stream; the file is then positioned at StartByte.
			if (LengthOf(path) > 0 || (UploadStream == null && LocalFile.Length() > 0)) {
				string fileName = (LengthOf(path) > 0) ? path : GetLocalFileText();
				try {
					file = new SharedCore.FileDataSource(fileName);
					if (StartByte > 0L) {
						file.Seek(StartByte);
					}
				} catch (System.Exception) {
					if (file != null) {
						try {
							file.Close();
						} catch (System.IO.IOException) {
						}
					}
					throw new EngineException(ErrorFileAccess, "Cannot open file \"" + fileName + "\" for reading.");
				}
				fromFile = true;
			} else if (UploadStream != null && StartByte > 0L) {
				try {
					UploadStream.Seek(StartByte);
				} catch (System.Exception) {
					throw new EngineException(ErrorStreamAccess, "Could not seek upload stream to StartByte.");
				}
			}

			// Ceiling division: total 25 MiB with 10 MiB fragments gives 2 + 1 = 3 chunks.
			// currentChunk starts at StartByte / FragmentSize, so a resume at 10 MiB starts at
			// chunk 1.
			totalChunks = (int) ((total / FragmentSize) + ((total % FragmentSize == 0L) ? 0 : 1));
			currentChunk = (int) (StartByte / FragmentSize);

			if (StartByte < total) {
				BeginProgress(total);
				try {
					ByteBuffer chunk = new ByteBuffer();
					// ReadChunk does not move StartByte, so an OnChunk override must advance it
					// past each chunk for this loop to end.
					while (StartByte < total) {
						ReadChunk((!fromFile) ? UploadStream : file, data, fromFile, total, chunk);
						OnChunk(chunk, total);
						currentChunk++;
						bool[] abort = new bool[1];
						// CheckAbort gets the 1-based chunk number just finished; setting abort[0]
						// throws ErrorUserAborted.
						CheckAbort(currentChunk, totalChunks, abort);
						if (abort[0]) {
							throw new EngineException(ErrorUserAborted, "Upload was aborted by user.");
						}
					}
				} catch (EngineException) {
					if (fromFile) {
						try {
							file.Close();
						} catch (System.IO.IOException) {
						}
					}
					throw;
				} finally {
					ResetProgressState();
				}
			}

			// After a completed upload the resume state is cleared, so the next transfer starts
			// from byte 0.
			StartByte = 0L;
			currentChunk = totalChunks = 0;

			if (UploadStream != null && ShouldCloseStream()) {
				try {
					UploadStream.Close();
				} catch (System.Exception ex) {
					throw new EngineException(ErrorStreamAccess, "Error when closing stream: " + EngineException.GetMessage(ex));
				}
			}
			if (fromFile) {
				try {
					file.Close();
				} catch (System.IO.IOException ex) {
					throw new EngineException(ErrorFileAccess, "Error when closing file: " + EngineException.GetMessage(ex));
				}
			}
		}

		/// <summary>
		/// Receives each fragment in order, with total being the full upload size. An override must
		/// send the fragment and move StartByte forward.
		/// </summary>
		protected internal virtual void OnChunk(ByteBuffer chunk, long total) {
		}

		/// <summary>
		/// Returns the whole percentage of base + current over total, or -1 when the total is
		/// unknown. For example, 512 of 2048 gives 25. When nothing is done yet, the result is 100
		/// only for an empty total during an active transfer.
		/// </summary>
		private int ComputePercent() {
			long done = progressBase + progressCurrent;
			if (progressTotal == UnknownLong) {
				return Unknown;
			}
			if (done == 0L) {
				return (progressTotal == 0L && (progressState == ProgressUploading || progressState == ProgressDownloading)) ? 100 : 0;
			}
			if (done == progressTotal) {
				return 100;
			}
			return (int) (((double) done / progressTotal) * 100);
		}

		protected internal void StartUnknownProgress() {
			StartProgress(UnknownLong);
		}

		/// <summary>
		/// Prepares download-side progress in state 3. With ProgressAbsolute off, counts start at 0
		/// and the total excludes StartByte; a negative total stays unknown so that UpdateProgress
		/// can fill it in later.
		/// </summary>
		protected internal void StartProgress(long total) {
			ResetProgressState();
			progressBase = (ProgressAbsolute) ? StartByte : 0L;
			progressCurrent = 0L;
			if (total >= 0) {
				progressTotal = total;
				if (!ProgressAbsolute) {
					progressTotal -= StartByte;
				}
			}
			progressState = StateThree;
		}

		/// <summary>
		/// Prepares upload-side progress in state 1. Nested calls only raise the depth, so an outer
		/// TransferChunks keeps its counters while inner requests run.
		/// </summary>
		protected internal void BeginProgress(long total) {
			if (progressDepth == 0) {
				this.ResetProgressState();
				progressDepth++;
				progressBase = (ProgressAbsolute) ? StartByte : 0L;
				progressCurrent = 0L;
				progressTotal = total;
				if (!ProgressAbsolute) {
					progressTotal -= StartByte;
				}
				progressState = OptionFirst;
			} else {
				progressDepth++;
			}
		}

		/// <summary>
		/// Fires when the percentage is unknown, reaches 100, or has grown by at least ProgressStep
		/// since the last event. Because lastPercent starts at -1, the first 0 percent fires with
		/// the default step of 1.
		/// </summary>
		private void ReportProgress(int direction) {
			int percent = ComputePercent();
			if (percent == Unknown || percent == 100 || (percent - lastPercent) >= ProgressStep) {
				lastPercent = percent;
				FireProgress(direction, progressBase + progressCurrent, progressTotal, lastPercent);
			}
		}

		protected internal void ResetProgressState() {
			EndProgress(false);
		}

		/// <summary>
		/// Lowers the nesting depth and resets every counter once it reaches 0, or at once when
		/// forced.
		/// </summary>
		private void EndProgress(bool force) {
			progressDepth--;
			if (force || progressDepth <= 0) {
				progressDepth = 0;
				progressState = ProgressIdle;
				progressBase = progressCurrent = progressTotal = UnknownLong;
				lastPercent = NotFound;
			}
		}

        /// <summary>
        /// Direction 0 updates are ignored unless the state is 1 or 2, and direction 1 updates are
        /// ignored unless it is 3 or 4. States 1 and 3 emit a first event and move to 2 and 4.
        /// Later counts update progressCurrent until the total is reached, which forces an end.
        /// </summary>
        private void UpdateProgress(int direction, long transferred) {
            if (progressState == 0 || (progressState <= 2 && direction != 0) || (progressState >= 3 && direction != 1)) {
                return;
            }
            switch (progressState) {
			case 1:
				try {
					ReportProgress(direction);
				} finally {
					progressState = 2;
				}
				break;
			case 2:
				if (transferred != UnknownLong) {
					// When a request finishes short of the total, its count is folded into
					// progressBase, so the next request's byte counts, which start again from 0,
					// add to it.
					if (transferred == TransferFinished) {
						if (progressBase + progressCurrent == progressTotal) {
							transferred = 0;
						} else {
							progressBase += progressCurrent;
							progressCurrent = 0L;
							return;
						}
					} else if ((progressBase + transferred) > progressTotal) {
						transferred = progressTotal - progressBase;
					}
					if (transferred >= 0) {
						progressCurrent = transferred;
					}
					try {
						ReportProgress(direction);
					} finally {
						if ((progressBase + progressCurrent) == progressTotal) {
							EndProgress(true);
						}
					}
				}
				break;
			case 3:
				// An unknown total is taken from the response content length at TransferInfo[1],
				// plus StartByte when progress is absolute, unless transfer mode and connection
				// mode are both 2, in which case it stays unknown.
				if (progressTotal < 0L) {
					if (GetTransferMode() == 2 && GetConnectionMode() == 2) {
						progressTotal = UnknownLong;
					} else {
						progressTotal = TransferInfo[MinFragmentSize].ContentLength;
						if (ProgressAbsolute) {
							progressTotal += StartByte;
						}
					}
				}
				try {
					ReportProgress(direction);
				} finally {
					progressState = 4;
				}
				break;
			case 4:
				if (transferred == TransferFinished) {
					if (progressBase + progressCurrent == progressTotal) {
						transferred = 0;
					} else if (progressTotal == UnknownLong) {
						EndProgress(true);
						return;
					}
				}
				if (transferred >= 0) {
					progressCurrent = transferred;
				}
				try {
					ReportProgress(direction);
				} finally {
					if ((progressBase + progressCurrent) == progressTotal) {
						EndProgress(true);
					}
				}
				break;
			}
		}

		protected internal void SendMethodRequest(string url, int method, string body) {
			SendRequestWithData(url, method, body, true);
		}

		/// <summary>
		/// The body is encoded with the default encoding (UTF-8 from Initialize), and -1 is passed
		/// as the length.
		/// </summary>
		protected internal void SendRequestWithData(string url, int method, string body, bool readResponse) {
			TransmitData(url, method, EncodingHelper.GetBytes(body), -1, readResponse);
		}

		/// <summary>
		/// The output stream is captured before it is detached, so FinishDecryptingStream can still
		/// flush a decrypting wrapper.
		/// </summary>
		protected internal virtual void ClearSession() {
			RequestHeaders.Clear();
			OptionalHeaders.Clear();
			base.SetOutputFile("");
			SetInputFile("");
			SharedCore.StreamAdapter stream = GetOutputStream();
			base.SetOutputStream(null);
			base.SetInputStream(null);
			FinishDecryptingStream(stream);
		}

		/// <summary>
		/// A leading UTF-8 byte order mark is skipped before the body is decoded as text.
		/// </summary>
		protected internal void ReadResponseText(TextBuffer output) {
			byte[] body = GetResponseBody();
			if (ByteMatcher.StartsWith(body, Utf8Bom)) {
				output.Set(EncodingHelper.GetString(body, Utf8Bom.Length, body.Length - Utf8Bom.Length));
			} else {
				output.Set(EncodingHelper.GetString(body));
			}
		}

		protected internal virtual void OnHeadFailed() {
		}

		protected internal void WriteResponseTo(ByteBuffer data) {
			data.Set(GetResponseBody());
		}

		/// <summary>
		/// Sends PATCH and MOVE as action 5 with a custom method name, which is always cleared
		/// afterwards. A failure with a non-empty body goes to HandleErrorBody, except for code 201
		/// and interrupts. Otherwise a failed HEAD (3) calls OnHeadFailed and the error is
		/// rethrown.
		/// </summary>
		protected internal void PerformRequest(int method, bool deliver) {
			EngineException error = null;
			try {
				if (method == PatchAction) {
					SetCustomMethod("PATCH");
					method = 5;
				} else if (method == MoveAction) {
					SetCustomMethod("MOVE");
					method = 5;
				}
				SendRequest(method);
			} catch (EngineException ex) {
				error = ex;
			} finally {
				SetCustomMethod("");
			}

			TextBuffer body = new TextBuffer();
			if (error != null) {
				this.ReadResponseText(body);
				if (body.Length() > 0 && error.GetCode() != InterruptedErrorCode && error.GetCode() != 201 ) {
					HandleErrorBody(body);
				} else {
					if (method == StateThree) {
						OnHeadFailed();
					}
					throw error;
				}
			}

			// Runs even after HandleErrorBody returns, so both handlers can see the same body.
			if (deliver) {
				this.ReadResponseText(body);
				DeliverResponse(body);
			}
		}

		private void AppendRawRequest(TextBuffer output) {
			if (!IsTransferredRequestOn()) {
				throw new EngineException(ErrorTransferredRequestRequired, "You must set TransferredRequest to ON first.");
			}
			output.Append(((RequestBytes != null) ? ByteArrayHelper.ToText(RequestBytes) : "") + ByteArrayHelper.ToText(AgentInfo.GetBytes()));
		}

		private void AppendRawResponse(TextBuffer output) {
			if (!IsTransferredRequestOn()) {
				throw new EngineException(ErrorTransferredRequestRequired, "You must set TransferredRequest to ON first.");
			}
			output.Append(GetStatusLine() + LineBreak + GetResponseHeaders() + LineBreak + ByteArrayHelper.ToDisplayText(GetResponseBody()));
		}

		protected internal string FindHeaderValue(string name) {
			SharedCore.ObjectList headers = GetResponseHeaderList();
			for (int i = 0; i < headers.Size(); i++) {
				NamedHeader header = (NamedHeader) headers.Get(i);
				if (header.NameEquals(name)) {
					return header.GetValue();
				}
			}
			return "";
		}

		/// <summary>
		/// Does nothing unless TransferredRequest is on. It appends to the raw logs, adding marker
		/// lines when DebugLogging is set, and swallows every exception so logging cannot fail a
		/// transfer.
		/// </summary>
		protected internal void LogRequestResponse() {
			if (!IsTransferredRequestOn()) {
				return;
			}
			try {
				if (this.DebugLogging) {
					this.RawRequestBuffer.Append("*********BEGIN REQUEST*********\r\n");
				}
				AppendRawRequest(this.RawRequestBuffer);
				if (this.DebugLogging) {
					this.RawRequestBuffer.Append("\r\n*********END REQUEST*********\r\n");
					this.RawResponseBuffer.Append("*********BEGIN RESPONSE*********\r\n");
				}
				AppendRawResponse(this.RawResponseBuffer);
				if (this.DebugLogging) {
					this.RawResponseBuffer.Append("\r\n*********END RESPONSE*********\r\n");
				}
			} catch (System.Exception) {
			}
		}

		protected internal void ClearLogBuffers() {
			this.RawRequestBuffer.Clear();
			this.RawResponseBuffer.Clear();
		}

		protected internal void SetRequestHeader(string name, string value) {
			AddHeaderValue(RequestHeaders, name, value, true);
		}

		protected internal void SetRequestHeaderInt(string name, int value) {
			StringPair pair = new StringPair();
			pair.SetFirst(name);
			pair.SetSecondInt(value);
			StoreHeader(RequestHeaders, pair, true);
		}

		protected internal void SetRequestHeaderLong(string name, long value) {
			StringPair pair = new StringPair();
			pair.SetFirst(name);
			pair.SetSecondLong(value);
			StoreHeader(RequestHeaders, pair, true);
		}

		protected internal void SetRequestHeaderIfPresent(string name, string value) {
			if (value != null && LengthOf(value) > 0) {
				SetRequestHeader(name, value);
			}
		}

		protected internal void SetOptionalHeaderInt(string name, int value) {
			StringPair pair = new StringPair();
			pair.SetFirst(name);
			pair.SetSecondInt(value);
			StoreHeader(OptionalHeaders, pair, false);
		}

		protected internal void SetOptionalHeaderLong(string name, long value) {
			StringPair pair = new StringPair();
			pair.SetFirst(name);
			pair.SetSecondLong(value);
			StoreHeader(OptionalHeaders, pair, false);
		}

		protected internal void SetOptionalHeader(string name, string value) {
			AddHeaderValue(OptionalHeaders, name, value, false);
		}

		protected internal void AddHeaderValue(SharedCore.ObjectList headers, string name, string value, bool append) {
			StringPair pair = new StringPair();
			pair.SetFirst(name);
			pair.SetSecond(value);
			StoreHeader(headers, pair, append);
		}

		/// <summary>
		/// A header with an empty name is dropped. Append mode always adds a new entry, so request
		/// headers may repeat; otherwise the first entry with the same name, as judged by
		/// CompareText, gets the new value.
		/// </summary>
		private void StoreHeader(SharedCore.ObjectList headers, StringPair pair, bool append) {
			if (LengthOf(pair.GetFirst()) == 0) {
				return;
			}
			int index = (append) ? Unknown : IndexOfHeader(headers, pair.GetFirst());
			if (index >= 0) {
				((StringPair) headers.Get(index)).SetSecond(pair.GetSecond());
			} else {
				headers.Add(pair);
			}
		}

		protected internal void SetOptionalHeaderIntIf(bool condition, string name, int value) {
			if (condition) {
				SetOptionalHeaderInt(name, value);
			}
		}

		protected internal void SetOptionalHeaderLongIf(bool condition, string name, long value) {
			if (condition) {
				SetOptionalHeaderLong(name, value);
			}
		}

		protected internal void SetOptionalHeaderIf(bool condition, string name, string value) {
			if (condition) {
				SetOptionalHeader(name, value);
			}
		}

		/// <summary>
		/// Only non-empty values are added, and they go to the optional headers, which replace
		/// rather than repeat.
		/// </summary>
		protected internal void SetHeaderIfNotEmpty(string name, string value) {
			SetOptionalHeaderIf(value != null && LengthOf(value) > 0, name, value);
		}

		protected internal bool ContainsHeader(SharedCore.ObjectList headers, string name) {
			return IndexOfHeader(headers, name) >= 0;
		}

		/// <summary>
		/// Returns the index of the first header with a matching name, or -1.
		/// </summary>
		protected internal int IndexOfHeader(SharedCore.ObjectList headers, string name) {
			for (int i = 0; i < headers.Size(); i++) {
				StringPair pair = (StringPair) headers.Get(i);
				if (CompareText(name, pair.GetFirst()) == 0) {
					return i;
				}
			}
			return NotFound;
		}

		/// <summary>
		/// Removes only the first matching entry; repeated request headers of the same name stay.
		/// </summary>
		protected internal void RemoveHeader(SharedCore.ObjectList headers, string name) {
			int index = IndexOfHeader(headers, name);
			if (index >= 0) {
				headers.DeleteAt(index);
			}
		}

		/// <summary>
		/// True only when every bit of flag is set: value 6 with flag 2 is true, and with flag 3 it
		/// is false.
		/// </summary>
		protected internal bool HasFlag(int value, int flag) {
			return (value & flag) == flag;
		}

		protected internal void WriteUserAgent(TextBuffer output) {
			output.Set(ByteArrayHelper.GetUserAgent());
		}

		/// <summary>
		/// Joins the items with separator between them, so "a" and "b" with "/" give "a/b"; an
		/// empty list leaves output empty.
		/// </summary>
		protected internal void JoinStrings(StringList items, string separator, TextBuffer output) {
			output.Clear();

			if (items.Size() == 0) {
				return;
			}

			for (int i = 0; i < items.Size(); i++) {
				if (i > 0) {
					output.Append(separator);
				}
				output.Append(items.Get(i));
			}
		}

		protected internal void ExtractPathSegments(string path, string separator, StringList segments) {
			SplitPathSegments(path, separator, segments, true, false, false);
		}

		/// <summary>
		/// Splits path on separator into segments. With trimming on, empties off and duplicates
		/// off, the pieces " a ", "b" and "a" become ["a", "b"]. An empty path returns before
		/// segments is cleared, so earlier contents stay.
		/// </summary>
		protected internal void SplitPathSegments(string path, string separator, StringList segments, bool trim, bool keepEmpty, bool allowDuplicates) {
			if (LengthOf(path) == 0) {
				return;
			}

			HeaderReader reader = new HeaderReader(path, separator, false);
			reader.SetSkipEmpty(!keepEmpty);
			segments.Clear();
			TextBuffer segment = new TextBuffer();
			while (reader.HasNext()) {
				segment.Set(reader.Next());
				if (trim) {
					segment.Trim();
					if (!keepEmpty && segment.Length() == 0) {
						continue;
					}
				}
				if (allowDuplicates || segments.Find(segment.ToText()) < 0) {
					segments.Append(segment.ToText());
				}
			}
		}

		/// <summary>
		/// Normalises a path by splitting, trimming and removing duplicates, then joining again. An
		/// empty path leaves output untouched.
		/// </summary>
		protected internal void JoinPathSegments(string path, string separator, TextBuffer output) {
			if (LengthOf(path) == 0) {
				return;
			}
			StringList segments = new StringList();
			ExtractPathSegments(path, separator, segments);
			JoinStrings(segments, separator, output);
		}

		/// <summary>
		/// Splits path at its last "/", or at the first one after any leading "/" when fromStart is
		/// set. "/a/b/c" gives parent "/a/b" and name "c", or parent "a" and name "b/c" with
		/// fromStart. With no "/" and fromStart off, the whole text becomes the name and the parent
		/// becomes empty.
		/// </summary>
		public static void SplitLastSegment(string path, TextBuffer parent, TextBuffer name, bool fromStart) {
			parent.Set(path);
			if (fromStart && parent.StartsWith("/")) {
				parent.RemoveStart(BaseIndex + 1);
			}
			int index = (fromStart) ? parent.IndexOfText("/") : parent.LastIndexOfText("/");
			if (index > -1) {
				// A trailing "/" leaves name unchanged and only cuts it from parent: "a/b/" gives
				// parent "a/b".
				if (index < parent.Length() - ProgressUploadReady) {
					name.Set(parent.Substring(index + 1));
				}
				parent.Slice(0, index);
			} else {
				if (!fromStart) {
					name.Set(parent.ToText());
					parent.Set("");
				}
			}
		}

		protected internal void RequireNonEmpty(string value, string message) {
			ValidateRequired(value, message, false);
		}

		/// <summary>
		/// Null or empty throws, with ErrorMissingValue when missingValue is set and 202 otherwise.
		/// </summary>
		protected internal void ValidateRequired(string value, string message, bool missingValue) {
			if (value == null || LengthOf(value) == 0) {
				throw new EngineException((missingValue) ? ErrorMissingValue : 202, message);
			}
		}

		/// <summary>
		/// The component hears of the end first, then progress is closed with the TransferFinished
		/// marker.
		/// </summary>
		public override void EndTransfer(int direction) {
			if (component != null) {
				component.FireEndTransfer(direction);
			}
			UpdateProgress(direction, TransferFinished);
		}

		public override void OnError(int code, string description) {
			if (this.component != null) {
				this.component.FireError(code, description);
			}
		}
		/// <summary>
		/// Called after every uploaded chunk; setting abort[0] to true stops TransferChunks with
		/// ErrorUserAborted.
		/// </summary>
		public virtual void CheckAbort(int current, int total, bool[] abort) {
		}
		public override void OnHeader(string field, string value) {
			if (this.component != null) {
				this.component.FireHeader(field, value);
			}
		}

		public override void OnLog(int logLevel, string message, string logType) {
			if (this.component != null) {
				this.component.FireLog(logLevel, message, logType);
			}
		}

		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (this.component != null) {
				this.component.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
			}
		}
		/// <summary>
		/// Passes -1 so that UpdateProgress only moves from state 1 to 2 or 3 to 4 without changing
		/// progressCurrent.
		/// </summary>
		public override void OnStartTransfer(int direction) {
			if (component != null) {
				component.FireStartTransfer(direction);
			}
			UpdateProgress(direction, NotFound);
		}

		/// <summary>
		/// With AllowTransferEventOnly set, the received data is discarded before the event fires;
		/// progress then uses the base class's running byte count.
		/// </summary>
		public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
            if (allowTransferEventOnly) {
                DiscardTransferData();
            }
            if (component != null) {
                component.FireTransfer(direction, bytesTransferred, percentDone, text);
            }
			UpdateProgress(direction, GetBytesTransferred());
		}

		/// <summary>
		/// The UTF-8 byte order mark, which ReadResponseText strips from response bodies.
		/// </summary>
		public static byte[] Utf8Bom = {239, 187, 191};
	}
}
