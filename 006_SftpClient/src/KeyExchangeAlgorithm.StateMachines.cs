using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;

namespace SftpClient {
	abstract partial class KeyExchangeAlgorithm : ProtocolBase {
		private sealed partial class SessionStartMachine : IAsyncStateMachine {
			/// <summary>
			/// A fresh entry creates a new decompressor and a new compressor, each with a
			/// 65536-byte buffer and its flag cleared. The cleared emk makes ReceivePacketMachine
			/// parse a zlib header again. Any bytes held in emy are then passed to L, followed by
			/// emy.f(). Resuming in state 0 finishes only that emy.f() step and then goes on to WA.
			/// </summary>
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
					TaskAwaiter awaiter;
					SessionStartMachine machine;
					if (state == 0) {
						awaiter = this.c;
						this.c = default(TaskAwaiter);
						this.State = state = -1;
						awaiter.GetResult();
						this.Session.emy.f();
					} else if (state != 1) {
						this.Session.emi = new ZlibDecompressor();
						this.Session.emj = new byte[65536];
						this.Session.emk = false;
						this.Session.emf = new ZlibCompressor();
						this.Session.emg = new byte[65536];
						this.Session.emh = false;
						if (this.Session.emy.i() > 0) {
							awaiter = this.Session.L(this.Session.emy.C(), false).GetAwaiter();
							if (!awaiter.IsCompleted) {
								this.State = state = 0;
								this.c = awaiter;
								machine = this;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SessionStartMachine>(ref awaiter, ref machine);
								return;
							}
							awaiter.GetResult();
							this.Session.emy.f();
						}
					}
					// Reached after the L branch and also on a fresh start with an empty emy; only
					// state 1 skips the WA call.
					if (state == 1) {
						awaiter = this.c;
						this.c = default(TaskAwaiter);
						this.State = state = -1;
					} else {
						awaiter = this.Session.WA(true).GetAwaiter();
						if (!awaiter.IsCompleted) {
							this.State = state = 1;
							this.c = awaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SessionStartMachine>(ref awaiter, ref machine);
							return;
						}
					}
					awaiter.GetResult();
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Parses one received buffer into as many packets as it holds. Progress on the current
		/// packet is stored on the session, not here, so a packet cut off at the end of Buffer
		/// carries on with the next buffer.
		/// </summary>
		private sealed class ReceivePacketMachine : IAsyncStateMachine {
			private enum Step {
				Continue,
				Suspend,
				Finish
			}
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public byte[] Buffer;
			public bool Flag;
			public KeyExchangeAlgorithm Session;
			/// <summary>
			/// remaining and offset track the unread part of Buffer; every stage takes bytes from
			/// offset and subtracts what it took from remaining.
			/// </summary>
			private int remaining;
			private int offset;
			private int count;
			private int headerCount;
			private byte[] packetBuffer;
			private int headerSize;
			private byte[] payload;
			private int payloadIndex;
			private PacketBuffer packet;
			private int processState;
			private byte[] sequenceBytes;
			private byte[] grownBuffer;
			private byte[] mac;
			private byte[] macSequenceBytes;
			private int index;
			private string macError;
			private int inflatedLength;
			private string zlibError;
			private int cmf;
			private int flags;
			private byte[] inflateBuffer;
			/// <summary>
			/// Result of A(packet); false sends the packet to eje in AfterDispatch.
			/// </summary>
			private bool handled;
			private Exception error;
			private TaskAwaiter<bool> handledAwaiter;
			private TaskAwaiter awaiter;
			public ReceivePacketMachine() {}
			/// <summary>
			/// Run catches its own exceptions and reports them through Session.q, so the catch here
			/// only sees failures raised by that reporting step.
			/// </summary>
			void IAsyncStateMachine.MoveNext() {
				try {
					if (this.Run(this.State) == Step.Suspend) {
						return;
					}
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			/// <summary>
			/// State 0 resumes after the dispatch await and goes on through AfterDispatch. State 1
			/// resumes after WA(false) and stops, because the rest of Buffer was handed to emy.
			/// State 2 resumes after the renegotiation flush and returns to parsing. Any other
			/// state starts a new buffer with Begin.
			/// </summary>
			private Step Run(int state) {
				try {
					Step step;
					if (state == 0) {
						TaskAwaiter<bool> resumed = this.handledAwaiter;
						this.handledAwaiter = default(TaskAwaiter<bool>);
						this.State = -1;
						this.handled = resumed.GetResult();
						step = this.AfterDispatch();
					} else if (state == 1) {
						TaskAwaiter resumed = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = -1;
						resumed.GetResult();
						return Step.Finish;
					} else if (state == 2) {
						TaskAwaiter resumed = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = -1;
						resumed.GetResult();
						step = Step.Continue;
					} else {
						step = this.Begin();
					}
					// Per-packet references are dropped each round. Once remaining reaches 0 the
					// machine finishes even with a half-read packet, since that packet's progress
					// is already kept on the session.
					while (step == Step.Continue) {
						this.packetBuffer = null;
						this.payload = null;
						this.packet = null;
						if (!(this.remaining > 0)) {
							return Step.Finish;
						}
						step = this.ReadNext();
					}
					return step;
				} catch (Exception ex) {
					this.error = ex;
					this.Session.q(this.error is SftpException ? this.error as SftpException : new SftpException(this.error));
					return Step.Finish;
				}
			}
			private Step Begin() {
				if (this.Session.ejr) {
					this.Session.qY("Received " + this.Buffer.Length + " bytes:\r\n" + this.Session.qW(this.Buffer));
					this.Session.qY((("Parameters:\r\n  SingleLineMode:  " + this.Session.Nq()) + "\r\n  ProcessState:    " + this.Session.els) + "\r\n  InRead:          " + this.Session.N + "\r\n  InDecrypted:     " + this.Session.elu + "\r\n  InPacketLength:  " + this.Session.elt + "\r\n  BlockSize:       " + this.Session.elq + "\r\n  InMacLength:     " + this.Session.ema + "\r\n  InMacIndex:      " + this.Session.emc + "\r\n");
				}
				// Nothing is parsed when Nq() is true, or on a call that finds QM false; both
				// cases leave QM true and finish without touching the buffer.
				if (this.Session.Nq()) {
					this.Session.QM = true;
					return Step.Finish;
				}
				if (!this.Session.QM) {
					this.Session.QM = true;
					return Step.Finish;
				}
				this.remaining = this.Buffer.Length;
				this.offset = 0;
				return Step.Continue;
			}
			/// <summary>
			/// Moves the current packet through stages kept in Session.els: 0 resets counters, 4
			/// reads the length in ely mode, 1 reads the first header bytes otherwise, 2 reads the
			/// body and 3 collects the MAC. A stage that runs short of bytes returns Continue with
			/// els unchanged, and Run's loop ends once remaining is 0.
			/// </summary>
			private Step ReadNext() {
				this.count = 0;
				this.processState = this.Session.els;
				int stage = this.processState;
				if (stage == 0) {
					this.Session.emc = 0;
					this.Session.elu = 0;
					this.Session.N = 0;
					this.Session.elt = 0;
					// In ely mode the MAC object takes the sequence number before any packet byte,
					// because every byte from the length field on passes through it as it arrives.
					if (this.Session.ely) {
						this.Session.elw.Initialize();
						this.sequenceBytes = FileHelper.Eb(this.Session.eme);
						this.Session.elw.TransformBlock(this.sequenceBytes, 0, this.sequenceBytes.Length, this.sequenceBytes, 0);
						this.Session.els = 4;
						stage = 4;
					} else {
						this.Session.els = 1;
						stage = 1;
					}
				}
				if (stage == 4) {
					this.headerCount = Math.Min(4 - this.Session.N, this.remaining);
					this.Session.elw.TransformBlock(this.Buffer, this.offset, this.headerCount, this.Session.elr, this.Session.N);
					this.Session.N = this.Session.N + this.headerCount;
					this.Session.elu = this.Session.elu + this.headerCount;
					this.remaining -= this.headerCount;
					this.offset += this.headerCount;
					if (this.Session.N < 4) return Step.Continue;
					// The +4 makes elt count the four length bytes already held, so stage 2 reads
					// until N reaches elt; if Vh returns 60, elt is 64.
					this.Session.elt = FileHelper.Vh(this.Session.elr, 0) + 4;
					if (this.Session.ejr) this.Session.qY("ETM Header Read(" + this.Session.N + ") bytes, Packet Length: " + this.Session.elt);
					// elr is replaced by a buffer of exactly elt bytes holding the header, so the
					// whole packet sits in elr from index 0.
					this.packetBuffer = new byte[this.Session.elt];
					Array.Copy(this.Session.elr, 0, this.packetBuffer, 0, 4);
					this.Session.elr = this.packetBuffer;
					this.Session.els = 2;
					stage = 2;
				} else if (stage == 1) {
					// With rf() only a 4-byte prefix is read before the packet size is known;
					// otherwise a full block of elq bytes is read first.
					this.headerSize = (this.Session.rf() ? 4 : this.Session.elq);
					this.count = Math.Min(this.remaining, this.headerSize - this.Session.N);
					this.Session.l(this.Buffer, this.offset, this.count);
					this.offset += this.count;
					this.remaining -= this.count;
					if (this.Session.N < this.headerSize) {
						return Step.Continue;
					}
					// Under rf() the size comes from the PacketCipher in elp, whose pending buffer
					// was sized as 4 + length + tag bytes.
					if (this.Session.rf()) this.Session.elt = (this.Session.elp as PacketCipher).GetBufferedLength();
					else this.Session.elt = FileHelper.Vh(this.Session.elr, 0) + 4;
					if (this.Session.ejr) this.Session.qY("Header Read(" + this.Session.N + ") bytes, Decrypted(" + this.Session.elu + ") bytes:\r\n" + this.Session.S(this.Session.elr, 0, this.Session.N) + "\r\nPacket Length: " + this.Session.elt);
					// elr grows only when the packet is larger than it is, and the N bytes already
					// read are kept.
					if (this.Session.elt > this.Session.elr.Length) {
						this.grownBuffer = new byte[this.Session.elt];
						Array.Copy(this.Session.elr, 0, this.grownBuffer, 0, this.Session.N);
						this.Session.elr = this.grownBuffer;
						this.grownBuffer = null;
					}
					this.Session.els = 2;
					stage = 2;
				}
				if (stage == 2) {
					this.count = Math.Min(this.remaining, this.Session.elt - this.Session.N);
					// In ely mode body bytes are fed to the MAC object in place before l is given
					// them.
					if (this.Session.ely) {
						this.Session.elw.TransformBlock(this.Buffer, this.offset, this.count, this.Buffer, this.offset);
					}
					this.Session.l(this.Buffer, this.offset, this.count);
					this.offset += this.count;
					this.remaining -= this.count;
					if (this.Session.ejr) this.Session.qY("Body Read(" + this.Session.N + ") bytes, Decrypted(" + this.Session.elu + ") bytes:\r\n" + this.Session.S(this.Session.elr, 0, this.Session.N));
					if (this.Session.N < this.Session.elt) {
						return Step.Continue;
					}
					// Stage 3 has no branch of its own: a packet resuming there skips the stages
					// above and lands directly in the MAC collection below.
					this.Session.els = 3;
				}
				// MAC bytes can also cross buffers; emc counts how many of the ema bytes are in
				// emb so far. With ema 0 this block is skipped and the check below passes at once.
				if (this.Session.ema > 0) {
					this.count = Math.Min(this.remaining, this.Session.ema - this.Session.emc);
					Array.Copy(this.Buffer, this.offset, this.Session.emb, this.Session.emc, this.count);
					this.Session.emc = this.Session.emc + this.count;
					this.offset += this.count;
					this.remaining -= this.count;
				}
				if (this.Session.emc < this.Session.ema) {
					return Step.Continue;
				}
				if (this.Session.elw != null) {
					// Without ely the MAC is computed only now, over the sequence number and all
					// elt bytes of elr.
					if (!this.Session.ely) {
						this.Session.elw.Initialize();
						this.macSequenceBytes = FileHelper.Eb(this.Session.eme);
						this.Session.elw.TransformBlock(this.macSequenceBytes, 0, this.macSequenceBytes.Length, this.macSequenceBytes, 0);
						this.Session.elw.TransformBlock(this.Session.elr, 0, this.Session.elt, this.Session.elr, 0);
						this.macSequenceBytes = null;
					}
					this.Session.elw.TransformFinalBlock(GlobalSettings.X, 0, 0);
					this.mac = CryptoUtil.y(this.Session.elw);
					// Only the first ema bytes of the computed value are compared with emb.
					for (this.index = 0; this.index < this.Session.ema; this.index++) {
						if (!(this.mac[this.index] == this.Session.emb[this.index])) {
							this.macError = ("SSH packet verification failed: HMAC mismatch (sequence number " + this.Session.eme) + ").";
							throw new SftpException(1015, this.macError);
						}
					}
					this.mac = null;
				}
				// eme advances once per complete packet, after the check, whether or not a MAC is
				// in use.
				this.Session.eme = this.Session.eme + 1;
				// h is given offset 5, past the 4 length bytes and the padding count at elr[4].
				// Its length excludes the padding and, under rf(), 16 more bytes. Example: elt 32
				// and padding 10 without rf() give 32 - 5 - 10 = 17.
				this.payload = FileHelper.h(this.Session.elr, 5, this.Session.elt - 5 - (this.Session.elr[4] & 255) - (this.Session.rf() ? 16 : 0));
				this.payloadIndex = 0;
				if (this.Session.emi != null) {
					// The 2-byte zlib header is parsed only on the first compressed packet after
					// the decompressor was created. emk then stays true because later packets
					// continue the same stream.
					if (!this.Session.emk) {
						this.zlibError = null;
						this.cmf = this.payload[this.payloadIndex++] & 255;
						this.flags = this.payload[this.payloadIndex++] & 255;
						// Per the zlib format the method nibble must be 8 and the window field at
						// most 7 (so cmf ≤ 127). The preset-dictionary bit must be clear, and
						// cmf·256 + flags must be a multiple of 31. Example: 0x78 0x9C gives 30876
						// = 31 × 996 and passes.
						if (!((this.cmf & 15) == 8)) {
							this.zlibError = "Unsupported compression algorithm, or stream is not in zlib format.";
						} else if (this.cmf > 127) {
							this.zlibError = "Unsupported LZ77 window size.";
						} else if ((this.flags & 32) == 32) {
							this.zlibError = "Dictionaries are not supported.";
						} else if (((this.cmf << 8) + this.flags) % 31 != 0) {
							this.zlibError = "FCHECK value is incorrect.";
						}
						if (this.zlibError != null) {
							throw new SftpException(1016, this.zlibError);
						}
						this.Session.emk = true;
						this.zlibError = null;
					}
					this.Session.emi.T(this.payload, this.payloadIndex, this.payload.Length - this.payloadIndex);
					this.inflatedLength = 0;
					// emj grows by 65536 bytes whenever inflatedLength reaches its length; d's
					// return is added to inflatedLength, and the loop repeats while a() is above
					// 0.
					do {
						if (this.Session.emj.Length == this.inflatedLength) {
							this.inflateBuffer = new byte[this.inflatedLength + 65536];
							Array.Copy(this.Session.emj, 0, this.inflateBuffer, 0, this.inflatedLength);
							this.Session.emj = this.inflateBuffer;
							this.inflateBuffer = null;
						}
						this.inflatedLength += this.Session.emi.d(this.Session.emj, this.inflatedLength, this.Session.emj.Length - this.inflatedLength);
					} while (this.Session.emi.a() > 0);
					this.payload = FileHelper.h(this.Session.emj, 0, this.inflatedLength);
				}
				// els goes back to 0 before dispatch, so the next packet starts fresh even if
				// dispatch suspends.
				this.Session.els = 0;
				this.packet = new PacketBuffer(this.payload);
				this.packet.Z();
				this.Session.Ml(this.packet, false);
				// If A has not completed, its awaiter is stored as state 0 and Run later resumes
				// into AfterDispatch with the result.
				TaskAwaiter<bool> dispatchAwaiter = this.Session.A(this.packet).GetAwaiter();
				if (!dispatchAwaiter.IsCompleted) {
					this.State = 0;
					this.handledAwaiter = dispatchAwaiter;
					ReceivePacketMachine machine = this;
					this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, ReceivePacketMachine>(ref dispatchAwaiter, ref machine);
					return Step.Suspend;
				}
				this.handled = dispatchAwaiter.GetResult();
				return this.AfterDispatch();
			}
			private Step AfterDispatch() {
				// Packets that A did not handle go to eje, whose Count also gates the zlib branch
				// below.
				if (!this.handled) {
					this.Session.eje.p(this.packet);
				}
				ChannelDictionary.p(((GlobalSettings)this.Session).Y);
				// Here the rest of Buffer is not parsed: it is stored in emy, which
				// SessionStartMachine passes to L after rebuilding the zlib objects.
				if (this.Session.eje.Count > 0 && this.Session.elm.Equals("zlib@openssh.com") && KeyExchangeAlgorithm.qj(this.packet) == 52) {
					if (this.remaining > 0) this.Session.emy.l(this.Buffer, this.offset, this.remaining);
					TaskAwaiter flushAwaiter = this.Session.WA(false).GetAwaiter();
					if (!flushAwaiter.IsCompleted) {
						this.State = 1;
						this.awaiter = flushAwaiter;
						ReceivePacketMachine machine = this;
						this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ReceivePacketMachine>(ref flushAwaiter, ref machine);
						return Step.Suspend;
					}
					flushAwaiter.GetResult();
					return Step.Finish;
				}
				// With ejn at 4, every packet's elt is added to P. Example: ejq 1000, P 980 and
				// elt 32 give 1012, which triggers. emn then blocks a second trigger, and
				// FlushAsync is awaited before parsing resumes.
				if (this.Session.ejn == 4) {
					this.Session.P = this.Session.P + this.Session.elt;
					if (this.Session.P >= this.Session.ejq && this.Session.ejq > 0L && !this.Session.emn && !this.Session.ekt) {
						this.Session.emn = true;
						this.Session.ejn = 4;
						this.Session.qS("Key renegotiation threshold exceeded. Beginning key renegotiation.");
						TaskAwaiter renegotiationAwaiter = this.Session.FlushAsync().GetAwaiter();
						if (!renegotiationAwaiter.IsCompleted) {
							this.State = 2;
							this.awaiter = renegotiationAwaiter;
							ReceivePacketMachine machine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ReceivePacketMachine>(ref renegotiationAwaiter, ref machine);
							return Step.Suspend;
						}
						renegotiationAwaiter.GetResult();
					}
				}
				return Step.Continue;
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Awaits My(Code, Text) and, only after it succeeds, resets emt and ejn to 0; if My
		/// throws, both keep their values and the task faults.
		/// </summary>
		private sealed class ServiceRequestMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public int Code;
			public string Text;
			public KeyExchangeAlgorithm Session;
			private TaskAwaiter awaiter;
			public ServiceRequestMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
					TaskAwaiter current;
					if (state == 0) {
						current = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = state = -1;
					} else {
						current = this.Session.My(this.Code, this.Text).GetAwaiter();
						if (!current.IsCompleted) {
							this.State = state = 0;
							this.awaiter = current;
							ServiceRequestMachine machine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ServiceRequestMachine>(ref current, ref machine);
							return;
						}
					}
					current.GetResult();
					this.Session.emt = 0;
					this.Session.ejn = 0;
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Same shape as the machine above, but awaits MS and resets only emt, leaving ejn as it
		/// was.
		/// </summary>
		private sealed class SendServiceMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public int Code;
			public string Text;
			public KeyExchangeAlgorithm Session;
			private TaskAwaiter awaiter;
			public SendServiceMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
					TaskAwaiter current;
					if (state == 0) {
						current = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = state = -1;
					} else {
						current = this.Session.MS(this.Code, this.Text).GetAwaiter();
						if (!current.IsCompleted) {
							this.State = state = 0;
							this.awaiter = current;
							SendServiceMachine machine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SendServiceMachine>(ref current, ref machine);
							return;
						}
					}
					current.GetResult();
					this.Session.emt = 0;
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Awaits qa(1) once and completes with its outcome, faulting if qa faults.
		/// </summary>
		private sealed class WaitMessageMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public KeyExchangeAlgorithm Session;
			private TaskAwaiter awaiter;
			public WaitMessageMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
					TaskAwaiter current;
					if (state == 0) {
						current = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = state = -1;
					} else {
						current = this.Session.qa(1).GetAwaiter();
						if (!current.IsCompleted) {
							this.State = state = 0;
							this.awaiter = current;
							WaitMessageMachine machine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, WaitMessageMachine>(ref current, ref machine);
							return;
						}
					}
					current.GetResult();
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Has no awaited step: the first MoveNext completes the task without reading Entry or
		/// Session.
		/// </summary>
		private sealed class DisconnectMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public FileEntry Entry;
			public KeyExchangeAlgorithm Session;
			public DisconnectMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Has no awaited step: the first MoveNext completes the task without reading Entry, Packet
		/// or Session.
		/// </summary>
		private sealed class SendMessageMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public FileEntry Entry;
			public PacketBuffer Packet;
			public KeyExchangeAlgorithm Session;
			public SendMessageMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
		/// <summary>
		/// Awaits qP(true). An SftpException whose m() is 135 is dropped, and any other
		/// SftpException goes to Session.q; both cases complete the task successfully. Exceptions
		/// of other types fault it.
		/// </summary>
		private sealed class IgnoreErrorMachine : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public KeyExchangeAlgorithm Session;
			private SftpException error;
			private TaskAwaiter awaiter;
			public IgnoreErrorMachine() {}
			void IAsyncStateMachine.MoveNext() {
				int state = this.State;
				try {
					try {
						TaskAwaiter current;
						if (state == 0) {
							current = this.awaiter;
							this.awaiter = default(TaskAwaiter);
							this.State = state = -1;
						} else {
							current = this.Session.qP(true).GetAwaiter();
							if (!current.IsCompleted) {
								this.State = state = 0;
								this.awaiter = current;
								IgnoreErrorMachine machine = this;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, IgnoreErrorMachine>(ref current, ref machine);
								return;
							}
						}
						current.GetResult();
					} catch (SftpException ex) {
						this.error = ex;
						if (this.error.m() != 135) {
							this.Session.q(this.error);
						}
					}
				} catch (Exception ex) {
					this.State = -2;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {}
		}
	}
}
