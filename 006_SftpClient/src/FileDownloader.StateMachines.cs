/*
 * Runs the downloader's asynchronous SFTP steps as IAsyncStateMachine classes. Each class keeps
 * its locals in fields, records a numbered resume point in State, parks on an awaiter, and
 * finishes through its builder's SetResult or SetException. Work on one file is carried by an
 * SftpChannelState whose RequestCounter serves as the phase: canonicalizing and opening/reading
 * advance it a step per call, and WaitForCompletionStateMachine waits for it to reach 99. Requests
 * go out through Session.NM, whose int result is stored with AddRequestId. Replies are matched by
 * PeekRequestId and PeekPacket and checked through Session.YY, and failures recorded in
 * LastException are rethrown by the waiter.
 */
using System;
using System.Runtime.CompilerServices;

namespace SftpClient {
	internal sealed partial class FileDownloader : FileClientBase {
		private sealed partial class InitializeStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SftpClientBase Request;
			public FileDownloader Owner;
			private PacketBuffer buffer;
			private int offset;
			private PacketBuffer extensionsPacket;
			private object caughtError;
			private int count;
			private SftpException lastError;
			private int replyVersion;
			private string extensionName;
			private string extensionValue;
			private TaskAwaiter awaiter;
			private TaskAwaiter<int> intAwaiter;
		}

		/// <summary>
		/// Checks one reply packet against the expected request id, type and status code, then
		/// waits until Session.Jc() is positive. It hands the packet to the active channel object
		/// afterwards.
		/// </summary>
		private sealed class ReceiveResponseStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public PacketBuffer response;
			public int expectedType;
			public int expectedCode;
			public int requestId;
			public string operationName;
			public FileDownloader Session;
			private int responseType;
			private int responseId;
			private string message;
			private int errorCode;
			private string errorText;
			private string errorMessage;
			private string typeErrorMessage;
			private TaskAwaiter voidAwaiter;

			/// <summary>
			/// Entry with State 0 resumes after the wait, so the header read and CheckResponse run
			/// only once, on first entry.
			/// </summary>
			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					if (state != 0) {
						response.y();
						responseType = response.Z();
					}
					try {
						if (state == 0) {
							TaskAwaiter waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = state = -1;
							waiter.GetResult();
						} else {
							CheckResponse();
						}
						// Loops on Session.Jg().e() until Session.Jc() turns positive; when Jg()
						// is null the loop spins without awaiting.
						while (!(Session.Jc() > 0L)) {
							if (Session.Jg() != null) {
								TaskAwaiter waiter = Session.Jg().e().GetAwaiter();
								if (!waiter.IsCompleted) {
									State = state = 0;
									voidAwaiter = waiter;
									ReceiveResponseStateMachine machine = this;
									Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
									return;
								}
								waiter.GetResult();
							}
						}
					} finally {
						// A negative state means the method is finishing rather than suspending,
						// so the packet is handed off only once. A suspended pass leaves state at
						// 0 and skips this block.
						if (state < 0) {
							if (Session.X) {
								object channel = Session.Jg();
								if (channel is CommandRequest) {
									((CommandRequest)channel).d(response, false);
								} else {
									((SftpSession)channel).a(response, false);
								}
							} else {
								if (Session.dro != null) Session.dro.E(response, false);
							}
						}
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			/// <summary>
			/// A mismatch here throws and ends the operation. Error text is built from
			/// operationName so each caller's failure names its own step.
			/// </summary>
			private void CheckResponse() {
				// Any reply whose type is not 2 carries a request id, which must equal the id the
				// caller peeked.
				if (responseType != 2) {
					responseId = response.ob();
					if (responseId != requestId) {
						// For example, operationName "Close file handle" with requestId 7 and
						// reply id 9 yields "Close file handle failed: received invalid response
						// from server (expected response id 7; received 9)."
						message = string.Concat(new string[] { operationName, " failed: received invalid response from server (expected response id ", requestId.ToString(), "; received ", responseId.ToString(), ")." });
						throw new SftpException(1105, message);
					}
				}
				// An expectedCode of -1 turns off the type and status checks entirely.
				if (expectedCode != -1) {
					if (responseType == 101) {
						errorCode = response.ob();
						// Status 0 and the caller's expectedCode are both accepted, so a caller
						// can treat one non-zero code as a normal result.
						if (errorCode != 0 && errorCode != expectedCode) {
							errorText = null;
							// When Session.c is greater than 2, the text is read from the packet
							// with the Jg() encoding; otherwise it is looked up with PathUtil.g.
							if (Session.c > 2) {
								errorText = response.RP(((GlobalSettings)Session.Jg()).Z());
							} else {
								errorText = PathUtil.g(errorCode);
							}
							errorMessage = string.Concat(operationName, " failed [", errorCode.ToString(), "]");
							if (errorText != null && errorText.Length > 0) {
								errorMessage = string.Concat(errorMessage, ": ", errorText);
							}
							// For example, code 4 with text "Failure" gives "Open remote file
							// failed [4]: Failure." with the period appended once.
							if (!errorMessage.EndsWith(".", StringComparison.Ordinal)) {
								errorMessage += ".";
							}
							throw new SftpException(1103, errorMessage);
						}
					} else if (responseType != expectedType) {
						typeErrorMessage = string.Concat(new string[] { operationName, " failed: received invalid response from server (expected response type ", expectedType.ToString(), "; received ", responseType.ToString(), ")." });
						throw new SftpException(1105, typeErrorMessage);
					}
				}
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Waits until the channel state reaches RequestCounter 99, then rethrows any exception
		/// recorded in it. Session.PM(Context) runs on each failure path before the throw.
		/// </summary>
		private sealed class WaitForCompletionStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SftpChannelState Context;
			public FileDownloader Session;
			private SftpException failure;
			private TaskAwaiter voidAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					if (state != 0) {
						// Runs on first entry only, before any wait.
						Context.Owner = "";
					}
					try {
						if (state == 0) {
							TaskAwaiter waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = state = -1;
							waiter.GetResult();
						}
						while (Context.RequestCounter != 99) {
							// These checks run before every wait, so a closed channel or a lost
							// connection ends the wait with an SftpException instead of looping.
							if (Session.Je()) throw new SftpException("Channel is closed.");
							if (!Session.Jg().oY()) throw new SftpException("Connection disconnected.");
							TaskAwaiter waiter = Session.GU().GetAwaiter();
							if (!waiter.IsCompleted) {
								State = state = 0;
								voidAwaiter = waiter;
								WaitForCompletionStateMachine machine = this;
								Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
								return;
							}
							waiter.GetResult();
						}
					} catch (SftpException ex) {
						failure = ex;
						Session.PM(Context);
						throw failure;
					}
					// Steps such as canonicalization record errors in LastException instead of
					// throwing, so this is where those errors reach the awaiting caller.
					if (Context.LastException != null) {
						Session.PM(Context);
						throw Context.LastException;
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Prepares the session on a connection in three awaited steps: Session.NZ, then reset plus
		/// Session.NU, then optional resolution of the initial path R. States 0, 1 and 2 resume
		/// after each of these in turn.
		/// </summary>
		private sealed class InitializePathStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public CommandRequest Connection;
			public FileDownloader Session;
			private string resolvedPath;
			private SftpException failure;
			private string pathText;
			private TaskAwaiter voidAwaiter;
			private TaskAwaiter<string> stringAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					if (state == 2) {
						ResolveInitialPath(true);
					} else if (state == 1) {
						TaskAwaiter waiter = voidAwaiter;
						voidAwaiter = default(TaskAwaiter);
						State = -1;
						if (AfterStart(waiter)) {
							return;
						}
					} else {
						TaskAwaiter waiter;
						if (state == 0) {
							waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = -1;
						} else {
							waiter = Session.NZ(Connection).GetAwaiter();
							if (!waiter.IsCompleted) {
								State = 0;
								voidAwaiter = waiter;
								InitializePathStateMachine machine = this;
								Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
								return;
							}
						}
						waiter.GetResult();
						// Session state is rebound to the new connection and the three collections
						// are emptied only after NZ completes. Nothing from an earlier connection
						// stays in B, drh or drk.
						Session.drp = Connection;
						Session.dri = ((GlobalSettings)Connection).Y;
						((GlobalSettings)Connection).b("UTF-8");
						Session.B.Clear();
						Session.drh.Clear();
						Session.drk.Clear();
						TaskAwaiter startWaiter = Session.NU((SftpClientBase)Connection).GetAwaiter();
						if (!startWaiter.IsCompleted) {
							State = 1;
							voidAwaiter = startWaiter;
							InitializePathStateMachine machine = this;
							Builder.AwaitUnsafeOnCompleted(ref startWaiter, ref machine);
							return;
						}
						if (AfterStart(startWaiter)) {
							return;
						}
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			/// <summary>
			/// Resolving the initial path happens only when Session.drr is set. A true result means
			/// the machine has suspended and MoveNext must return at once.
			/// </summary>
			private bool AfterStart(TaskAwaiter waiter) {
				waiter.GetResult();
				if (!Session.drr) {
					return false;
				}
				return ResolveInitialPath(false);
			}

			private bool ResolveInitialPath(bool resuming) {
				try {
					TaskAwaiter<string> waiter;
					if (resuming) {
						waiter = stringAwaiter;
						stringAwaiter = default(TaskAwaiter<string>);
						State = -1;
					} else {
						// R is passed through Nt and then Nr, and the awaited string replaces R.
						waiter = Session.Nr(Session.Nt(Session.R)).GetAwaiter();
						if (!waiter.IsCompleted) {
							State = 2;
							stringAwaiter = waiter;
							InitializePathStateMachine machine = this;
							Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
							return true;
						}
					}
					resolvedPath = waiter.GetResult();
					Session.R = resolvedPath;
					resolvedPath = null;
				} catch (SftpException ex) {
					failure = ex;
					// The rethrown exception keeps the original code from failure.m() but its text
					// now names the path, e.g. Could not resolve initial remote path "/data":
					// followed by the original text.
					pathText = string.Concat("Could not resolve initial remote path \"", Session.R, "\": ", failure.q());
					throw new SftpException(failure.m(), pathText);
				}
				return false;
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Finishes closing a handle: when RequestCounter is 2 and a reply is queued, it checks
		/// that reply as type 101 with code 0. It then drops the request id and packet and calls
		/// Session.PM. In any other phase it completes without doing anything.
		/// </summary>
		private sealed class CloseHandleStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SftpChannelState Context;
			public FileDownloader Session;
			private int phase;
			private PacketBuffer handleBuffer;
			private TaskAwaiter voidAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					if (state == 0) {
						TaskAwaiter waiter = voidAwaiter;
						voidAwaiter = default(TaskAwaiter);
						State = -1;
						CloseCompleted(waiter);
					} else {
						phase = Context.RequestCounter;
						if (phase == 2 && Context.PendingPacketCount() != 0) {
							handleBuffer = Context.PeekPacket();
							TaskAwaiter waiter = Session.YY(handleBuffer, 101, 0, Context.PeekRequestId(), "Close file handle").GetAwaiter();
							if (!waiter.IsCompleted) {
								State = 0;
								voidAwaiter = waiter;
								CloseHandleStateMachine machine = this;
								Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
								return;
							}
							CloseCompleted(waiter);
						}
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			/// <summary>
			/// The id and packet are removed only after the reply check succeeds. If the check
			/// throws, both stay queued.
			/// </summary>
			private void CloseCompleted(TaskAwaiter waiter) {
				waiter.GetResult();
				Context.RemoveRequestId();
				Context.DequeuePacket();
				Session.PM(Context);
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Advances one canonicalize-path request by one step each call. Phase 0 sends the request
		/// and moves to 2, phase 2 reads the reply and sets 11, and 11 becomes 99. If no reply is
		/// queued yet, the call ends with the phase left at 2 so a later call can continue.
		/// </summary>
		private sealed class CanonicalizePathStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SftpChannelState Context;
			public FileDownloader Session;
			private int phase;
			private PacketBuffer request;
			private int handleId;
			private int result;
			private int length;
			private PacketBuffer handleBuffer;
			private string pathText;
			private Exception failure;
			private TaskAwaiter<int> intAwaiter;
			private TaskAwaiter voidAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					try {
						if (state == 0) {
							TaskAwaiter<int> waiter = intAwaiter;
							intAwaiter = default(TaskAwaiter<int>);
							State = -1;
							if (OnRequestSent(waiter)) {
								return;
							}
						} else if (state == 1) {
							TaskAwaiter waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = -1;
							waiter.GetResult();
						} else if (state == 2) {
							TaskAwaiter waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = -1;
							OnPathReceived(waiter);
						} else {
							phase = Context.RequestCounter;
							if (phase == 2) {
								if (ReadReply()) {
									return;
								}
							} else if (phase == 0) {
								// StatusCode is appended as a byte only when it is 2 or 3; any
								// other value sends the path alone.
								request = PathUtil.m(16);
								request.C(Context.HostName, ((GlobalSettings)Session.Jg()).Z());
								if (Context.StatusCode == 2 || Context.StatusCode == 3) {
									request.Z((byte)Context.StatusCode);
								}
								TaskAwaiter<int> waiter = Session.NM(request).GetAwaiter();
								if (!waiter.IsCompleted) {
									State = 0;
									intAwaiter = waiter;
									CanonicalizePathStateMachine machine = this;
									Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
									return;
								}
								if (OnRequestSent(waiter)) {
									return;
								}
							}
						}
					} catch (Exception ex) {
						// Errors are not thrown from this machine: they are stored in
						// LastException, reported through Session.drp.s, and the state is forced
						// to 11 so that it is finished below.
						failure = ex;
						if (failure is SftpException) Context.LastException = (SftpException)failure; else Context.LastException = new SftpException(failure);
						Session.drp.s(Context.Owner, Context.LastException.m(), Context.LastException.q(), Context.Fingerprint, Context.UserName);
						Context.RequestCounter = 11;
					}
					// Success and failure both reach 11, and both become 99, so
					// WaitForCompletionStateMachine stops in either case.
					if (Context.RequestCounter == 11) {
						Context.RequestCounter = 99;
						Session.PM(Context);
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			/// <summary>
			/// The int returned by Session.NM is recorded as the outstanding request id that
			/// ReadReply later matches against the reply.
			/// </summary>
			private bool OnRequestSent(TaskAwaiter<int> waiter) {
				result = waiter.GetResult();
				handleId = result;
				Context.AddRequestId(handleId);
				Context.RequestCounter = 2;
				return ReadReply();
			}

			/// <summary>
			/// Returns true when it suspended. When nothing is queued it waits once on
			/// Session.Jg().e() and returns without processing a reply, leaving the phase at 2.
			/// </summary>
			private bool ReadReply() {
				CanonicalizePathStateMachine machine = this;
				if (Context.PendingPacketCount() == 0) {
					TaskAwaiter waiter = Session.Jg().e().GetAwaiter();
					if (!waiter.IsCompleted) {
						State = 1;
						voidAwaiter = waiter;
						Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
						return true;
					}
					waiter.GetResult();
					return false;
				}
				length = Context.PeekRequestId();
				handleBuffer = Context.PeekPacket();
				// Expected code 2 lets that status through CheckResponse, so OnPathReceived can
				// turn it into the "does not exist" error.
				TaskAwaiter response = Session.YY(handleBuffer, 104, 2, length, "Canonicalize path").GetAwaiter();
				if (!response.IsCompleted) {
					State = 2;
					voidAwaiter = response;
					Builder.AwaitUnsafeOnCompleted(ref response, ref machine);
					return true;
				}
				OnPathReceived(response);
				return false;
			}

			private void OnPathReceived(TaskAwaiter waiter) {
				waiter.GetResult();
				Context.RemoveRequestId();
				Context.DequeuePacket();
				// When handleBuffer.K(5) returns 2 the accepted status is reported as a missing
				// path with code 1106. For example, HostName "/tmp/x" gives: Cannot resolve path
				// "/tmp/x": path does not exist.
				if (handleBuffer.K(5) == 2) {
					pathText = string.Concat("Cannot resolve path \"", Context.HostName, "\": path does not exist.");
					throw new SftpException(1106, pathText);
				}
				handleBuffer.ob();
				Context.HostName = handleBuffer.RP(((GlobalSettings)Session.Jg()).Z());
				// The resolved path is made to end with KexAlgorithms.A exactly once.
				if (!Context.HostName.EndsWith(KexAlgorithms.A, StringComparison.Ordinal)) {
					Context.HostName += KexAlgorithms.A;
				}
				Context.RequestCounter = 11;
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		private sealed partial class FileOpenStateMachine : IAsyncStateMachine {
			/// <summary>
			/// Runs one step of opening and reading a file, selected by RequestCounter. Phase 0
			/// goes to 1 (send open) or 3 (send reads) depending on whether PrivateKey is already
			/// set. Phase 2 reads the open reply, phase 3 sends read requests, and phase 4 reads
			/// replies. The bool result is false when no reply was queued to process.
			/// </summary>
			void IAsyncStateMachine.MoveNext() {
				int state = State;
				bool outcome;
				try {
					switch (state) {
					case 0: {
						TaskAwaiter<int> waiter = intAwaiter;
						intAwaiter = default(TaskAwaiter<int>);
						State = -1;
						OnOpenSent(waiter);
						break;
					}
					case 1:
						if (ContinueOpen(true)) {
							return;
						}
						break;
					case 2: {
						TaskAwaiter waiter = voidAwaiter;
						voidAwaiter = default(TaskAwaiter);
						State = -1;
						OnReopened(waiter);
						break;
					}
					case 3: {
						TaskAwaiter<int> waiter = intAwaiter;
						intAwaiter = default(TaskAwaiter<int>);
						State = -1;
						OnChunkSent(waiter);
						if (SendChunks()) {
							return;
						}
						break;
					}
					case 4: {
						TaskAwaiter waiter = voidAwaiter;
						voidAwaiter = default(TaskAwaiter);
						State = -1;
						OnChunkRead(waiter);
						break;
					}
					default:
						// Set before the phase dispatch, so a resumed step returns whatever result
						// was set on the pass that suspended.
						result = true;
						innerState = Context.RequestCounter;
						switch (innerState) {
						case 2:
							if (ReadOpenReply()) {
								return;
							}
							break;
						case 3:
							if (SendChunks()) {
								return;
							}
							break;
						case 4:
							if (ReadChunk()) {
								return;
							}
							break;
						case 0:
							if (Context.PrivateKey == null) {
								Context.RequestCounter = 1;
								if (SendOpen()) {
									return;
								}
							} else {
								Context.RequestCounter = 3;
								if (SendChunks()) {
									return;
								}
							}
							break;
						case 1:
							if (SendOpen()) {
								return;
							}
							break;
						}
						break;
					}
					outcome = result;
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult(outcome);
			}

			private bool SendOpen() {
				// Builds the open request from the channel state and session settings; the
				// returned request id is queued by OnOpenSent and the phase moves to 2.
				openRequest = PathUtil.T(Context.HostName, Context.UserName, Context.LastErrorCode, Context.WriteOffset, Session.c, Session.o, Session.C, Session.Q, "\\", ((GlobalSettings)Session.Jg()).Z());
				TaskAwaiter<int> waiter = Session.NM(openRequest).GetAwaiter();
				if (!waiter.IsCompleted) {
					State = 0;
					intAwaiter = waiter;
					FileOpenStateMachine machine = this;
					Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
					return true;
				}
				OnOpenSent(waiter);
				return false;
			}

			private void OnOpenSent(TaskAwaiter<int> waiter) {
				awaitedResult = waiter.GetResult();
				lastResult = awaitedResult;
				Context.AddRequestId(lastResult);
				Context.RequestCounter = 2;
			}

			private bool ReadOpenReply() {
				if (Context.PendingPacketCount() == 0) {
					result = false;
					return false;
				}
				blockLength = Context.PeekRequestId();
				opened = true;
				handleBuffer = Context.PeekPacket();
				errorFlag = 0;
				return ContinueOpen(false);
			}

			/// <summary>
			/// A rejected open does not fail at once: the error is kept, Session.V is awaited, and
			/// the open is retried through phase 1.
			/// </summary>
			private bool ContinueOpen(bool resuming) {
				try {
					TaskAwaiter waiter;
					if (resuming) {
						waiter = voidAwaiter;
						voidAwaiter = default(TaskAwaiter);
						State = -1;
					} else {
						waiter = Session.YY(handleBuffer, 102, 0, blockLength, "Open remote file").GetAwaiter();
						if (!waiter.IsCompleted) {
							State = 1;
							voidAwaiter = waiter;
							FileOpenStateMachine machine = this;
							Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
							return true;
						}
					}
					waiter.GetResult();
				} catch (SftpException ex) {
					caughtError = ex;
					errorFlag = 1;
				}
				if (errorFlag != 1) {
					FinishOpen();
					return false;
				}
				pendingError = (SftpException)caughtError;
				opened = false;
				TaskAwaiter reconnect = Session.V(Context.HostName, Context.UserName).GetAwaiter();
				if (!reconnect.IsCompleted) {
					State = 2;
					voidAwaiter = reconnect;
					FileOpenStateMachine machine = this;
					Builder.AwaitUnsafeOnCompleted(ref reconnect, ref machine);
					return true;
				}
				OnReopened(reconnect);
				return false;
			}

			/// <summary>
			/// Port counts consecutive failed opens. Starting from 0, the sixth failure makes it 6
			/// and rethrows the kept error; earlier failures go back to phase 1.
			/// </summary>
			private void OnReopened(TaskAwaiter waiter) {
				waiter.GetResult();
				Context.Port++;
				if (Context.Port > 5) throw pendingError;
				pendingError = null;
				FinishOpen();
			}

			/// <summary>
			/// On success the retry count is reset and PrivateKey is taken from the reply, and
			/// Session.x is then called with HostName+UserName. After a failure the phase returns
			/// to 1 for another open.
			/// </summary>
			private void FinishOpen() {
				caughtError = null;
				if (opened) {
					Context.Port = 0;
					Context.PrivateKey = handleBuffer.oK();
				}
				Context.RemoveRequestId();
				Context.DequeuePacket();
				if (opened) Context.RequestCounter = 3; else Context.RequestCounter = 1;
				if (opened) Session.x(string.Concat(Context.HostName, Context.UserName), true, Context.PrivateKey);
			}

			/// <summary>
			/// Keeps at most 5 requests outstanding, and keeps WriteOffset within MaxPacketSize of
			/// ReadOffset.
			/// </summary>
			private bool SendChunks() {
				while (Context.RequestIdCount() < 5 && Context.WriteOffset - Context.ReadOffset < Context.MaxPacketSize) {
					// Chunk size is the smaller of Session.W and the room left in the window. For
					// example, W 32768, MaxPacketSize 100000, ReadOffset 0 and WriteOffset 81920
					// give 18080, after which the window is full.
					chunkSize = (int)(Session.W < Context.MaxPacketSize + Context.ReadOffset - Context.WriteOffset ? Session.W : Context.MaxPacketSize + Context.ReadOffset - Context.WriteOffset);
					chunkRequest = PathUtil.y(Context.PrivateKey, Context.WriteOffset, chunkSize);
					TaskAwaiter<int> waiter = Session.NM(chunkRequest).GetAwaiter();
					if (!waiter.IsCompleted) {
						State = 3;
						intAwaiter = waiter;
						FileOpenStateMachine machine = this;
						Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
						return true;
					}
					OnChunkSent(waiter);
				}
				Context.RequestCounter = 4;
				return false;
			}

			/// <summary>
			/// WriteOffset advances only after the send completes, so a failed send leaves the
			/// window unchanged.
			/// </summary>
			private void OnChunkSent(TaskAwaiter<int> waiter) {
				readResult = waiter.GetResult();
				bytesRead = readResult;
				Context.WriteOffset += chunkSize;
				Context.AddRequestId(bytesRead);
				chunkRequest = null;
			}

			private bool ReadChunk() {
				if (Context.PendingPacketCount() == 0) {
					result = false;
					return false;
				}
				readLength = Context.PeekRequestId();
				// Processing stops with a false result when the peeked request id is below
				// PeekPacket().K(1), leaving the packet queued.
				if (readLength < Context.PeekPacket().K(1)) {
					result = false;
					return false;
				}
				readRequest = Context.PeekPacket();
				// Code 1 is accepted as a non-error status, so such a reply is dequeued without
				// copying any data.
				TaskAwaiter waiter = Session.YY(readRequest, 103, 1, readLength, "Read remote file").GetAwaiter();
				if (!waiter.IsCompleted) {
					State = 4;
					voidAwaiter = waiter;
					FileOpenStateMachine machine = this;
					Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
					return true;
				}
				OnChunkRead(waiter);
				return false;
			}

			private void OnChunkRead(TaskAwaiter waiter) {
				waiter.GetResult();
				// Only replies of type 103 carry data. The count read by ob() is copied into
				// ReadBuffer at offset ProtocolVersion, and ProtocolVersion then grows by that
				// count.
				if (readRequest.T(0) == 103) {
					bytesReceived = readRequest.ob();
					readRequest.V(Context.ReadBuffer, Context.ProtocolVersion, bytesReceived);
					Context.ProtocolVersion += bytesReceived;
				}
				Context.DequeuePacket();
				Context.RemoveRequestId();
				// Once every request has been answered, the file is finished when ProtocolVersion
				// equals MaxPacketSize or the whole window has been requested; otherwise phase 3
				// sends the next batch.
				if (Context.RequestIdCount() == 0) {
					if (Context.ProtocolVersion == Context.MaxPacketSize || Context.WriteOffset - Context.ReadOffset == Context.MaxPacketSize) {
						Context.RequestCounter = 99;
						Session.PM(Context);
					} else {
						Context.RequestCounter = 3;
					}
				}
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Sends a type-22 descriptor created by Session.Na with Path in HostName, awaits
		/// Session.Nj, and returns whatever HostName holds afterwards. Descriptor is cleared on
		/// both exit paths.
		/// </summary>
		private sealed class ReadStringStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder<string> Builder;
			public string Path;
			public FileDownloader Session;
			private SftpChannelState Descriptor;
			private TaskAwaiter awaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				string value;
				try {
					TaskAwaiter waiter;
					if (state != 0) {
						Descriptor = Session.Na(22);
						Descriptor.HostName = Path;
						waiter = Session.Nj(Descriptor).GetAwaiter();
						if (!waiter.IsCompleted) {
							State = 0;
							awaiter = waiter;
							ReadStringStateMachine machine = this;
							Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
							return;
						}
					} else {
						waiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = -1;
					}
					waiter.GetResult();
					value = Descriptor.HostName;
				} catch (Exception ex) {
					State = -2;
					Descriptor = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Descriptor = null;
				Builder.SetResult(value);
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Waits until Session.Jg().Go() is true, stamps the packet, and writes it with Session.g.
		/// The result is the number written at offset 5, or 0 when no number was assigned.
		/// </summary>
		private sealed class SendPacketStateMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder<int> Builder;
			public PacketBuffer packet;
			public FileDownloader Session;
			private int bytesSent;
			private TaskAwaiter voidAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				int sent;
				try {
					if (state != 1) {
						if (state == 0) {
							TaskAwaiter waiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = state = -1;
							waiter.GetResult();
						}
						// Each pass awaits Session.Jg().e(); when Jg() is null the loop spins
						// without awaiting.
						while (!Session.Jg().Go()) {
							if (Session.Jg() != null) {
								TaskAwaiter waiter = Session.Jg().e().GetAwaiter();
								if (!waiter.IsCompleted) {
									State = state = 0;
									voidAwaiter = waiter;
									SendPacketStateMachine machine = this;
									Builder.AwaitUnsafeOnCompleted(ref waiter, ref machine);
									return;
								}
								waiter.GetResult();
							}
						}
						bytesSent = 0;
					}
					try {
						TaskAwaiter sendWaiter;
						if (state == 1) {
							sendWaiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = state = -1;
						} else {
							// Offset 0 receives packet.h() - 4, so a packet with h() of 20 stores
							// 16.
							packet.F(0, packet.h() - 4);
							// Only when Session.X is set and the byte at 4 is not 1 does the
							// packet get the next Session.U value at offset 5. That value is what
							// the caller gets back.
							if (Session.X && packet.T(4) != 1) {
								bytesSent = ++Session.U;
								packet.F(5, bytesSent);
							}
							sendWaiter = Session.g(packet.w(), 0, packet.h()).GetAwaiter();
							if (!sendWaiter.IsCompleted) {
								State = state = 1;
								voidAwaiter = sendWaiter;
								SendPacketStateMachine machine = this;
								Builder.AwaitUnsafeOnCompleted(ref sendWaiter, ref machine);
								return;
							}
						}
						sendWaiter.GetResult();
						sent = bytesSent;
					} finally {
						// Skipped while suspended at State 1. Once the send has finished or
						// failed, the packet goes to the channel handler with true and
						// ChannelDictionary.p is called with Session.dri.
						if (state < 0) {
							if (Session.X) {
								object channel = Session.Jg();
								if (channel is CommandRequest) {
									((CommandRequest)channel).d(packet, true);
								} else {
									((SftpSession)channel).a(packet, true);
								}
							} else {
								if (Session.dro != null) Session.dro.E(packet, true);
							}
							ChannelDictionary.p(Session.dri);
						}
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult(sent);
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}
	}
}
