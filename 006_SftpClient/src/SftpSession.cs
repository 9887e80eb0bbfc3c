/*
 * Runs asynchronous SFTP session tasks as nested state machines, each holding its inputs and the
 * owning SftpSession in fields and doing its work in one RunAsync method. Each MoveNext starts
 * RunAsync, parks on the awaiter while the task is pending, and then passes the result or
 * exception to its Builder. Requests are built as PacketBuffer objects and passed to Owner.i with
 * a byte code, a number and a label. This is how the machines get file attributes, a handle
 * string, disk space and a remote hash check. Shared owner state includes the dff flag and dge
 * counter used while sending, dfg during a request, and dgy and dgz filled by the disk-space
 * query.
 */
namespace SftpClient {
    using System;

    internal sealed partial class SftpSession : SftpClientBase, ISftpOperations {
        private sealed partial class ReadPacketStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<PacketBuffer> Builder;
            public int Offset;
            public int Length;
            public int Flags;
            public string Name;
            public SftpSession Owner;

            private PacketBuffer Packet;
            private int Count;
            private string Prefix;
            private PromptList Context;
            private bool IsComplete;
            private string Suffix;
            private string Label;
            private string Extension;
            private string Tag;
            private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

            public ReadPacketStateMachine() {
            }
        }

        /// <summary>
        /// Produces FileAttributes for FilePath, or null when the directory-listing route finds no
        /// matching entry.
        /// </summary>
        private sealed class FetchFileInfoStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<FileAttributes> Builder;
            public string FilePath;
            public bool IsReadOnly;
            public SftpSession Owner;

            private PacketBuffer Request;
            private PacketBuffer Response;
            private PacketBuffer Reply;
            private PacketBuffer DirectoryPacket;
            /// <summary>
            /// Ends the listing loop, and is set only when a reply yields code 101.
            /// </summary>
            private bool ReachedEnd;
            private FileAttributes Result;
            private PacketBuffer ListingPacket;
            private PacketBuffer ListingResponse;
            private int EntryCount;
            private int Index;
            private string EntryName;
            private FileAttributes Entry;

            private System.Runtime.CompilerServices.TaskAwaiter<FileAttributes> runAwaiter;

            public FetchFileInfoStateMachine() {
            }

            /// <summary>
            /// Takes one of two routes, chosen by Owner.dhh: a single request whose reply is parsed
            /// directly into FileAttributes, or a walk over the listing of dfn that returns the
            /// entry whose name equals dfo.
            /// </summary>
            public async System.Threading.Tasks.Task<FileAttributes> RunAsync() {
                // The comparison is ordinal, so case differences count. Any path without the
                // prefix from PathUtil.K is rewritten by PathUtil.b, using dfn, before it is used
                // in the request.
                if (!this.FilePath.StartsWith(PathUtil.K(this.Owner.dgk, GlobalSettings.V), System.StringComparison.Ordinal)) {
                    this.FilePath = PathUtil.b(this.Owner.dgk, this.Owner.dfn, this.FilePath);
                }
                if (this.Owner.dhh) {
                    // IsReadOnly picks code 7 when true and 17 otherwise.
                    this.Request = PathUtil.m(this.IsReadOnly ? (byte)7 : (byte)17);
                    this.Request.C(this.FilePath, ((GlobalSettings)this.Owner).Z());
                    // RT(0xffff) is added only when dfd is 4 or more; the same dfd also goes to
                    // FileAttributes to steer how the reply is parsed.
                    if (this.Owner.dfd >= 4) {
                        this.Request.RT(0xffff);
                    }
                    this.Reply = await this.Owner.i(this.Request, (byte)105, 0, "Get file properties");
                    this.Response = this.Reply;
                    this.Reply = null;

                    return new FileAttributes(this.Response, this.Owner.dfd);
                }
                // jF is awaited with dfn before the loop, and Rx is awaited in the finally block,
                // so Rx runs even when a read throws or an early return leaves the loop.
                await this.Owner.jF(this.Owner.dfn);
                this.ReachedEnd = false;
                try {
                    do {
                        // Ry is awaited before every directory read, not only once before the
                        // loop.
                        await this.Owner.Ry();
                        this.DirectoryPacket = PathUtil.m(12);
                        // Every read request carries dgf, and the label given to i names the step
                        // as reading the remote directory.
                        this.DirectoryPacket.Rv(this.Owner.dgf);
                        this.ListingResponse = await this.Owner.i(this.DirectoryPacket, (byte)104, 1, "Read remote directory");
                        this.ListingPacket = this.ListingResponse;
                        this.ListingResponse = null;
                        // Code 104 brings a batch of entries to scan and code 101 ends the loop.
                        // Any other code falls through with ReachedEnd still false, so another
                        // read is issued.
                        if (KeyExchangeAlgorithm.qj(this.ListingPacket) == 104) {
                            this.EntryCount = this.ListingPacket.ob();
                            for (this.Index = 0; this.Index < this.EntryCount; this.Index++) {
                                // When dfd is 3 or less, a second string follows each name and is
                                // read only to skip it. This keeps the parser lined up on the
                                // attributes that follow.
                                this.EntryName = this.ListingPacket.RP(((GlobalSettings)this.Owner).Z());
                                if (this.Owner.dfd <= 3) this.ListingPacket.RP(((GlobalSettings)this.Owner).Z());
                                this.Entry = new FileAttributes(this.ListingPacket, this.Owner.dfd);
                                // string.Equals is ordinal and case-sensitive. The first match
                                // returns at once and leaves the rest of the batch unread, while
                                // the finally block still awaits Rx.
                                if (this.EntryName.Equals(this.Owner.dfo)) {
                                    this.Result = this.Entry;
                                    return this.Result;
                                }
                                this.EntryName = null;
                                this.Entry = null;
                            }
                        } else if (KeyExchangeAlgorithm.qj(this.ListingPacket) == 101) {
                            this.ReachedEnd = true;
                        }
                        this.ListingPacket = null;
                    } while (!this.ReachedEnd);
                }
                finally {
                    await this.Owner.Rx();
                }
                // Reaching this point means every batch was scanned without a match, so the caller
                // gets null rather than an exception.
                this.Result = null;
                this.DirectoryPacket = null;
                return null;
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            /// <summary>
            /// With State 0 the machine is resuming after RunAsync completed; any other state
            /// starts RunAsync.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                FileAttributes result;
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            // State 0 marks the machine as parked, so the next MoveNext reads the
                            // finished result instead of starting RunAsync a second time.
                            this.State = 0;
                            FetchFileInfoStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    result = this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    // State -2 marks completion after failure as well as success. An exception
                    // from RunAsync becomes the fault of the Builder's task instead of escaping
                    // MoveNext.
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }
        }

        /// <summary>
        /// Writes Packet to dfl after filling in two header values, and uses the owner's dff flag
        /// to hold back while another send is marked in progress.
        /// </summary>
        private sealed class SendPacketStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public PacketBuffer Packet;
            public SftpSession Owner;

            private System.Runtime.CompilerServices.TaskAwaiter runAwaiter;

            public SendPacketStateMachine() {
            }

            public async System.Threading.Tasks.Task RunAsync() {
                // Awaits e on each pass until dff is false and Go returns true, then sets dff
                // before touching the packet.
                while (this.Owner.dff || !this.Owner.Go())
                    await ((ServerSession)this.Owner).e();
                this.Owner.dff = true;
                try {
                    // F gets 0 and h() minus 4; for a 29-byte buffer that value is 25.
                    this.Packet.F(0, this.Packet.h() - 4);
                    // Unless T(4) equals 1, dge is incremented before it is written at position 5,
                    // so consecutive numbered packets get consecutive values, for example 41 and
                    // then 42.
                    if (!(this.Packet.T(4) == 1)) this.Packet.F(5, ++this.Owner.dge);
                    await this.Owner.dfl.g(this.Packet.w(), 0, this.Packet.h());
                }
                finally {
                    // This finally block also runs when the write throws. It calls a with the
                    // packet and true, then clears dff so that sends waiting in the loop above can
                    // proceed.
                    this.Owner.a(this.Packet, true);
                    this.Owner.dff = false;
                    ChannelDictionary.p(((GlobalSettings)this.Owner).Y);
                }
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            /// <summary>
            /// Uses the same parking scheme as the other machines but has no result value, so
            /// success calls SetResult with no argument.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            this.State = 0;
                            SendPacketStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        /// <summary>
        /// Turns RemotePath into a string in three awaited steps: bytes from fY, a request that
        /// wraps those bytes and goes through i, and fl applied to K of the reply.
        /// </summary>
        private sealed class ReadHandleStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;
            public string RemotePath;
            public SftpSession Owner;

            private byte[] Content;
            private PacketBuffer OpenRequest;
            private PacketBuffer OpenReply;
            private byte[] Buffer;
            private PacketBuffer HandlePacket;
            private string HandleValue;

            private System.Runtime.CompilerServices.TaskAwaiter<string> runAwaiter;

            public ReadHandleStateMachine() { }

            public async System.Threading.Tasks.Task<string> RunAsync() {
                this.Buffer = await this.Owner.fY(this.RemotePath);
                this.Content = this.Buffer;
                this.Buffer = null;
                // This request is a fresh PacketBuffer rather than one from PathUtil.m as
                // elsewhere, and RT(0) is written before the content bytes.
                this.OpenRequest = new PacketBuffer();
                this.OpenRequest.RT(0);
                this.OpenRequest.j(this.Content);
                // Passes byte 0, -1 and an empty label, unlike the other callers of i here, which
                // pass a nonzero code, 0 or 1, and a readable label.
                this.HandlePacket = await this.Owner.i(this.OpenRequest, (byte)0, -1, "");
                this.OpenReply = this.HandlePacket;
                this.HandlePacket = null;
                this.HandleValue = await this.Owner.fl(this.OpenReply.K());
                return this.HandleValue;
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                string result;
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            this.State = 0;
                            ReadHandleStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    result = this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }
        }

        private sealed class QueryDiskSpaceStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SftpSession Owner;

            private PacketBuffer StatRequest;
            private PacketBuffer StatResponse;
            private long FragmentSize;
            private long TotalBlocks;
            private long AvailableBlocks;
            private PacketBuffer StatVfsPacket;
            private Exception StatError;
            private PacketBuffer SpaceResponse;
            private Exception SpaceError;
            private long FreeBytes;
            private long AvailableBytes;
            private long TotalBytes;
            private long FreeBlocks;
            private Exception FallbackError;

            private System.Runtime.CompilerServices.TaskAwaiter runAwaiter;

            public QueryDiskSpaceStateMachine() { }

            public async System.Threading.Tasks.Task RunAsync() {
                // Both extension requests are built from PathUtil.m(200), followed by the
                // extension name and then the path dfn.
                this.StatRequest = PathUtil.m(200);
                this.StatRequest.RC("statvfs@openssh.com");
                this.StatRequest.RC(this.Owner.dfn);
                this.StatResponse = new PacketBuffer();
                try {
                    this.StatVfsPacket = await this.Owner.i(this.StatRequest, (byte)201, 0, "Statvfs");
                    this.StatResponse = this.StatVfsPacket;
                    this.StatVfsPacket = null;
                    // Eleven values are read in order, but only the first, third and fourth are
                    // kept.
                    this.FragmentSize = this.TotalBlocks = this.AvailableBlocks = 0;
                    this.FragmentSize = this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.TotalBlocks = this.StatResponse.oy();
                    this.AvailableBlocks = this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();
                    this.StatResponse.oy();

                    // Block counts are scaled by FragmentSize; for example, 1000 available blocks
                    // times 4096 gives 4,096,000 in dgy. A successful statvfs returns here and
                    // skips the fallback.
                    this.Owner.dgy = this.AvailableBlocks * this.FragmentSize;
                    this.Owner.dgz = this.TotalBlocks * this.FragmentSize;
                    return;
                }
                catch (Exception ex) {
                    // Both values are zeroed first, and the error is then passed to c with its
                    // hash code and SftpException.V. Control then falls through to the
                    // space-available request.
                    this.StatError = ex;
                    this.Owner.dgy = (this.Owner.dgz = 0);
                    this.Owner.c(this.StatError.GetHashCode(), SftpException.V(this.StatError));
                }
                // The fallback rebuilds the request and replaces StatResponse, so nothing from the
                // first attempt is parsed.
                this.StatRequest = PathUtil.m(200);
                this.StatRequest.RC("space-available");
                this.StatRequest.RC(this.Owner.dfn);
                this.StatResponse = new PacketBuffer();
                try {
                    this.SpaceResponse = await this.Owner.i(this.StatRequest, (byte)201, 0, "Query avaliable space");
                    this.StatResponse = this.SpaceResponse;
                    this.SpaceResponse = null;
                }
                catch (Exception ex) {
                    // A failed second request also zeroes both values and reports through c, then
                    // ends the query without throwing.
                    this.SpaceError = ex;
                    this.Owner.dgy = (this.Owner.dgz = 0);
                    this.Owner.c(this.SpaceError.GetHashCode(), SftpException.V(this.SpaceError));
                    return;
                }
                try {
                    // Four values and a trailing ob read are parsed. Each stored value falls back
                    // to a second candidate when the first is not positive.
                    this.FreeBytes = this.AvailableBytes = this.TotalBytes = this.FreeBlocks = 0;
                    this.FreeBytes = this.StatResponse.oy();
                    this.AvailableBytes = this.StatResponse.oy();
                    this.TotalBytes = this.StatResponse.oy();
                    this.FreeBlocks = this.StatResponse.oy();
                    this.StatResponse.ob();
                    // For example, AvailableBytes 0 and FreeBlocks 700 set dgy to 700, and
                    // FreeBytes 5000 sets dgz to 5000 whatever TotalBytes holds.
                    this.Owner.dgy = (this.AvailableBytes > 0)
                        ? this.AvailableBytes
                        : this.FreeBlocks;
                    this.Owner.dgz = (this.FreeBytes > 0)
                        ? this.FreeBytes
                        : this.TotalBytes;
                }
                catch (Exception ex) {
                    // A parse failure here zeroes both values but, unlike the two request
                    // failures, is not passed to c.
                    this.FallbackError = ex;
                    this.Owner.dgy = (this.Owner.dgz = 0);
                }
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            this.State = 0;
                            QueryDiskSpaceStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        /// <summary>
        /// Compares a hash the server returns for the remote file dfo with one computed here over
        /// the local file dfq, and throws SftpException 1109 when they differ.
        /// </summary>
        private sealed class VerifyHashStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SftpSession Owner;

            private SftpFileHandle Handle;
            private PacketBuffer HashRequest;
            private PacketBuffer HashResponse;
            private string Algorithm;
            private byte[] LocalHash;
            private HashCalculator HashBuffer;
            private SftpFileHandle OpenHandle;
            private PacketBuffer ReadResponse;
            private long FileLength;
            private HashCalculator Hasher;
            private byte[] Chunk;
            private Exception ChunkError;
            private bool Matches;
            private int ByteIndex;

            private System.Runtime.CompilerServices.TaskAwaiter runAwaiter;

            public VerifyHashStateMachine() {
            }

            public async System.Threading.Tasks.Task RunAsync() {
                this.Handle = null;
                try {
                    // Handle is assigned only after E succeeds, so the finally block closes a
                    // handle only when one was opened.
                    this.OpenHandle = await this.Owner.E(this.Owner.dfo, this.Owner.dfu);
                    this.Handle = this.OpenHandle;
                    this.OpenHandle = null;
                    this.HashRequest = PathUtil.m(200);
                    this.HashRequest.RC("check-file-handle");
                    this.HashRequest.Rv(this.Handle.p());
                    // When GlobalSettings.adk is true, md5 is left out of the offered list;
                    // otherwise it is offered last.
                    this.HashRequest.RC(GlobalSettings.adk ? "sha256,sha224,sha384,sha512,sha1" : "sha256,sha224,sha384,sha512,sha1,md5");
                    this.HashRequest.RK(0L);
                    this.HashRequest.RK(0L);
                    this.HashRequest.RT(0);
                    this.ReadResponse = await this.Owner.i(this.HashRequest, (byte)201, 0, "Check file hash");
                    this.HashResponse = this.ReadResponse;
                    this.ReadResponse = null;
                    // The reply gives the algorithm name the server chose, then a byte array whose
                    // length comes from d. That array is the value the local hash is checked
                    // against.
                    this.Algorithm = this.HashResponse.od();
                    this.LocalHash = this.HashResponse.RU(this.HashResponse.d());
                    this.HashBuffer = new HashCalculator();
                    try {
                        // The local file is hashed with the algorithm the server named, from
                        // offset 0 over FileLength bytes taken from PathInfo(dfq).g().
                        this.FileLength = new PathInfo(this.Owner.dfq).g();
                        this.Hasher = this.HashBuffer;
                        this.Chunk = await PathUtil.x(this.Owner.dfq, 0L, this.FileLength, this.Algorithm);
                        this.Hasher.y(this.Chunk);
                        this.Hasher = null;
                        this.Chunk = null;
                    }
                    catch (Exception ex) {
                        // A failure while hashing locally is only stored here. The comparison
                        // below still runs and decides whether 1109 is thrown.
                        this.ChunkError = ex;
                    }
                    // A length mismatch skips the byte loop and goes straight to the throw. Equal
                    // lengths are compared byte by byte through PW, stopping at the first
                    // difference.
                    if (this.HashBuffer.i() == this.LocalHash.Length) {
                        this.Matches = true;
                        for (this.ByteIndex = 0; this.ByteIndex < this.LocalHash.Length; this.ByteIndex++) {
                            if (!(this.HashBuffer.PW(this.ByteIndex) == this.LocalHash[this.ByteIndex])) {
                                this.Matches = false;
                                break;
                            }
                        }
                        // Returning here is the only successful exit; every other path reaches the
                        // throw.
                        if (this.Matches) return;
                    }
                    throw new SftpException(1109, "Hashes do not match. The remote file is different from the localfile.");
                }
                finally {
                    // jy is awaited with the handle's p() whether the check passed, failed or
                    // threw, as long as E succeeded.
                    if (this.Handle != null) {
                        await this.Owner.jy(this.Handle.p());
                    }
                }
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            this.State = 0;
                            VerifyHashStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        /// <summary>
        /// Sends Packet through js and then awaits k for the reply. dfg is set for the whole
        /// exchange, and dfi is reset to 0 before anything is sent.
        /// </summary>
        private sealed class ExecuteRequestStateMachine :
            System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<PacketBuffer> Builder;
            public PacketBuffer Packet;
            public byte PacketType;
            public int RequestId;
            public string Path;
            public SftpSession Owner;

            private PacketBuffer Response;

            private System.Runtime.CompilerServices.TaskAwaiter<PacketBuffer> runAwaiter;

            public ExecuteRequestStateMachine() {
            }

            public async System.Threading.Tasks.Task<PacketBuffer> RunAsync() {
                try {
                    this.Owner.dfg = true;
                    this.Owner.dfi = 0;
                    await this.Owner.js(this.Packet);
                    // dge is read after js completes, so k receives the counter as it stands after
                    // the send, together with PacketType widened to int, RequestId and Path.
                    this.Response = await this.Owner.k((int)this.PacketType, this.RequestId, this.Owner.dge, this.Path);
                    return this.Response;
                }
                finally {
                    // dfg is cleared and ChannelDictionary.p is called with Y even when js or k
                    // throws.
                    this.Owner.dfg = false;
                    ChannelDictionary.p(((GlobalSettings)this.Owner).Y);
                }
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                PacketBuffer result;
                try {
                    if (this.State != 0) {
                        this.runAwaiter = this.RunAsync().GetAwaiter();
                        if (!this.runAwaiter.IsCompleted) {
                            this.State = 0;
                            ExecuteRequestStateMachine machine = this;
                            this.Builder.AwaitUnsafeOnCompleted(ref this.runAwaiter, ref machine);
                            return;
                        }
                    }
                    this.State = -1;
                    result = this.runAwaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }
        }

        private sealed partial class NoOpStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// The interface method has an empty body, as in every other machine in this class.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
            }
        }
    }
}
