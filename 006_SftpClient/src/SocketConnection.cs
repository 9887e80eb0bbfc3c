/*
 * Buffers bytes received from a socket in a circular array and cuts them into frames for the
 * driver: lines when HasPending is set, delimiter-terminated records, or chunks capped by the
 * buffer size and read limit. Receive completions enter through OnReceiveCompleted, which can hold
 * handlers on cancelWaiter and orders them with receiveGate before ReceiveAsync advances
 * writePosition or routes the bytes to an attached ChannelFilter. RunIoLoopAsync then drains the
 * ring, with readLoopActive keeping a second drain from starting, and delivers each frame through
 * ReceiveDataAsync while acting on the close stages. Sends go through SendCoreAsync to the filter
 * or TransmitAsync, and ReconnectAsync connects, waits and disconnects. Subclasses supply
 * ConnectCoreAsync, DetachAsync, TransmitAsync and OnConnectedAsync.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SftpClient {
    /// <summary>
    /// Base class for processing connections.
    /// </summary>
    internal abstract class SocketConnection: ChannelBase, IConnectionHost {

        /// <summary>
        /// Calls are compiled only into DEBUG builds; the body caches the driver's type name in
        /// driverName on first use.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugLog(string message) {
            if (driverName == null) {
                driverName = driver.GetType().Name;
            }
        }

        #region Protected Fields

        /// <summary>
        /// Target of every notification and data hand-off. Dispose sets it to null;
        /// NotifyClosedAsync and the null-conditional calls tolerate that, most other members do
        /// not.
        /// </summary>
        protected ProtocolBase driver = null;
        /// <summary>
        /// Current socket. Completions whose UserToken is not this instance are ignored, and while
        /// it is null writes throw 1117 and WaitForReadCycle returns at once. The constructor
        /// leaves it null.
        /// </summary>
        protected volatile Socket socket = null;
        protected Socket pendingSocket = null;
        /// <summary>
        /// When true, a SendCoreAsync call with flushFlag false may proceed; each send and each
        /// reconnect clears it, so one setting covers one send.
        /// </summary>
        protected volatile bool isBusy = false;
        /// <summary>
        /// Passed as the flush flag by WriteRangeAsync and written back to socket.Blocking by
        /// StopAsync.
        /// </summary>
        protected volatile bool blocking = true;
        protected int lastTransferred = 0;
        protected volatile bool autoFlush = true;
        /// <summary>
        /// Circular receive buffer. One slot is kept empty so equal read and write positions mean
        /// empty; with 65537 bytes at most 65536 are unread at once.
        /// </summary>
        protected byte[] buffer = null;
        /// <summary>
        /// When set, the extract methods copy into this array instead of allocating and store the
        /// real frame length in driver.ayh, so the array length is not the frame length; it must be
        /// at least as large as any frame or Array.Copy throws.
        /// </summary>
        protected byte[] userBuffer = null;
        /// <summary>
        /// readPosition starts the unread bytes, scanPosition marks how far framing has searched
        /// and persists between calls so a search resumes, and writePosition is where the next
        /// received byte goes.
        /// </summary>
        protected int readPosition = 0;
        protected int scanPosition = 0;
        protected int writePosition = 0;
        /// <summary>
        /// 0 is normal; 1 is what IsFinishing tests and makes FlushNowAsync run OnConnectedAsync; 2
        /// is set on a zero-byte receive or by DetachFilter and makes FlushNowAsync discard
        /// unframeable bytes and report the close.
        /// </summary>
        protected int closeStage = 0;
        protected volatile bool connected = false;
        protected volatile bool suppressErrors = false;
        protected Thread workerThread = null;
        /// <summary>
        /// Set by HandleReceiveAsync; handed to NotifyClosedAsync or rethrown by ReconnectAsync.
        /// </summary>
        protected SshException lastError = null;
        /// <summary>
        /// RunIoLoopAsync disconnects after a drain only when isClosing and stopRequested are both
        /// set and the ring is empty.
        /// </summary>
        protected bool isClosing = false;
        protected bool stopRequested = false;
        protected bool readingEnabled = false;
        protected bool keepAlive = true;

        #endregion
        
        #region Private Fields
        
        /// <summary>
        /// 0 when ReconnectAsync was told to keep the connection open, 1 otherwise; mode 0 adds
        /// ReleaseWaiters in ShutdownAsync and the driver.q call in RaiseErrorAsync.
        /// </summary>
        private int connectMode;
        private bool active = false;
        private bool secure = false;
        private bool pending = false;
        /// <summary>
        /// Largest chunk handed out by ReadAvailable and ReadDelimited; separate from the ring's
        /// capacity, which SetBufferSize grows only when needed.
        /// </summary>
        private int bufferSize = 2048;
        /// <summary>
        /// When positive, caps the chunk size further below bufferSize.
        /// </summary>
        private int readLimit = 0;
        private bool skipFlush = false;
        /// <summary>
        /// Terminator of the last line from ReadLine, or -1; kept until the next byte arrives so a
        /// '\n' after a '\r' can be skipped.
        /// </summary>
        private int lastLineTerminator = -1;
        /// <summary>
        /// Rate sampling for ThrottleAsync: byteCounter is divided by the time since sampleStart,
        /// and a gap above 60000 since lastSampleTime restarts the window.
        /// </summary>
        protected long byteCounter = 0;
        protected long totalBytes = 0;
        private long bandwidthLimit = 0;
        private long sampleStart = 0;
        protected long lastSampleTime = 0;
        /// <summary>
        /// Set while RunIoLoopAsync drains, so a second drain does not start; tested and set under
        /// writeLock.
        /// </summary>
        protected volatile bool readLoopActive = false;
        /// <summary>
        /// An empty array turns off delimiter framing and lets ReadAvailable return partial chunks.
        /// </summary>
        private byte[] delimiter = ChannelBase.X;
        private bool keepBuffered = false;
        private bool flushPending = false;
        /// <summary>
        /// pendingSwap sends the next received chunk to the filter straight from the ring at
        /// readPosition; bufferReady tells ReceiveAsync the filter was detached, so the next chunk
        /// is copied from carryBuffer into the ring.
        /// </summary>
        protected bool pendingSwap = false;
        protected bool bufferReady = false;
        protected volatile ChannelFilter filter = null;
        /// <summary>
        /// Receive area used while a filter is attached; AttachFilterAsync allocates 5 * 4096 =
        /// 20480 bytes.
        /// </summary>
        protected byte[] carryBuffer = null;
        /// <summary>
        /// Last snapshot of the filter's WX() result, so GetProperties still answers once the
        /// filter is gone.
        /// </summary>
        private Hashtable filterProperties = null;
        private string driverName = null;
        /// <summary>
        /// readCycleActive marks a WaitForReadCycle pass; readCycleSignal is what later callers
        /// await; receiveGate orders receive handlers; cancelWaiter, when set, holds every receive
        /// handler until AttachFilterAsync completes it.
        /// </summary>
        private volatile bool readCycleActive = false;
        private volatile TaskCompletionSource<int> readCycleSignal = null;
        private volatile TaskCompletionSource<int> receiveGate = null;
        protected volatile TaskCompletionSource<int> cancelWaiter = null;
        /// <summary>
        /// ReconnectAsync releases readLock on exit only when ownsLock is true.
        /// </summary>
        protected SemaphoreSlim readLock = new SemaphoreSlim(1, 1);
        protected bool ownsLock = false;
        /// <summary>
        /// Guards only the test-and-set of readLoopActive, not the drain itself.
        /// </summary>
        protected SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);

        #endregion

        #region Constructors

        /// <summary>
        /// The given socket is stored as pendingSocket, not socket. The ring gets 65536 usable
        /// bytes plus the one empty slot.
        /// </summary>
        public SocketConnection(ProtocolBase protocol, Socket initialSocket, object owner): base(owner) {
            driver = protocol;
            pendingSocket = initialSocket;
            buffer = new byte[65536 + 1];
        }   
        
        #endregion

        #region Protected Methods
        
        /// <summary>
        /// Under lock Y, calls e() on the driver and completes a pending readCycleSignal with 0,
        /// waking WaitForReadCycle callers parked on it; the IsCompleted check keeps a repeat call
        /// from throwing on SetResult.
        /// </summary>
        protected void ReleaseWaiters() {
            lock (Y) {
                ((ChannelBase)driver)?.e();
                TaskCompletionSource<int> signal = readCycleSignal;
                if (signal != null && !signal.Task.IsCompleted) {
                    signal.SetResult(0);
                }
            }
        }

        /// <summary>
        /// Waits for any signal already in place, then, unless another pass is active, claims the
        /// pass under lock Y with a second check and completes receiveGate with 1, releasing every
        /// receive handler waiting on it. With retryDelay above zero it then waits 1 millisecond or
        /// until ReleaseWaiters fires; only the sign of retryDelay matters. ReconnectAsync polls it
        /// with 1 until the socket is gone.
        /// </summary>
        public async Task WaitForReadCycle(int retryDelay) {
            if (socket == null) {
                return;
            }
            ((ChannelBase)driver)?.e();
            TaskCompletionSource<int> signal = readCycleSignal;
            if (signal != null) {
                await signal.Task;
            }
            g();
            if (readCycleActive) {
                return;
            }
            lock (Y) {
                ((ChannelBase)driver)?.e();
                if (readCycleActive) {
                    return;
                }
                readCycleActive = true;
                // Exchanging the gate to null means the handler that installed it sees receiveGate
                // changed and skips its own completion.
                TaskCompletionSource<int> gate = Interlocked.Exchange(ref receiveGate, null);
                if (gate != null && !gate.Task.IsCompleted) {
                    gate.SetResult(1);
                }
            }
            if (retryDelay > 0) {
                TaskCompletionSource<int> wait = new TaskCompletionSource<int>();
                readCycleSignal = wait;
                Task completed = await Task.WhenAny(Task.Delay(1), wait.Task);
                readCycleSignal = null;
                lock (Y) {
                    // If the delay won, the signal is completed here so a caller that captured it
                    // at the top does not wait forever; one already completed by ReleaseWaiters is
                    // left alone.
                    if (completed != wait.Task) {
                        if (!wait.Task.IsCompleted) {
                            wait.SetResult(0);
                        }
                    }
                }
            }

            readCycleActive = false;
            g();
            ((ChannelBase)driver)?.e();
        }
        
        /// <summary>
        /// Receive completions from a socket other than the current one are dropped. The rest runs
        /// on the thread pool without being awaited: it waits for cancelWaiter if set, then
        /// installs its own receiveGate or awaits one already installed, so handlers run one after
        /// another.
        /// </summary>
        protected void OnReceiveCompleted(object sender, SocketAsyncEventArgs args) {
            ReleaseWaiters();
            Socket source = args.UserToken as Socket;
            if (source != socket) {
                return;
            }
            // Captured before the thread-pool hop so the task does not read args later.
            int count = args.BytesTransferred;
            SocketError socketError = args.SocketError;
            var _ = Task.Run(async () => {
                ReleaseWaiters();
                TaskCompletionSource<int> waiter = cancelWaiter;
                if (waiter != null) {
                    await waiter.Task;
                    ReleaseWaiters();
                }
                TaskCompletionSource<int> gate = new TaskCompletionSource<int>();
                bool waited = false;
                // Installs this handler's gate only if none is there; otherwise the handler waits
                // on the existing one, which the installing handler or WaitForReadCycle completes.
                TaskCompletionSource<int> existing = Interlocked.CompareExchange(ref receiveGate, gate, null);
                if (existing != null) {
                    waited = true;
                    gate = existing;
                }
                if (waited) {
                    await gate.Task;
                    ReleaseWaiters();
                }
                await HandleReceiveAsync(count, socketError, source);
                ReleaseWaiters();
                // Only the handler that installed the gate clears and completes it, and only if it
                // is still current, since WaitForReadCycle may already have taken and completed
                // it.
                if (!waited) {
                    if (gate == receiveGate) {
                        receiveGate = null;
                        lock (Y) {
                            if (!gate.Task.IsCompleted) {
                                gate.SetResult(0);
                            }
                        }
                        ReleaseWaiters();
                    }
                }
            });
        }

        /// <summary>
        /// Socket errors are examined only when keep-alive is on. Aborted, reset and network-reset
        /// codes are dropped unless suppressErrors is true; other codes, or these with
        /// suppressErrors set, go to lastError. Either way the chunk is passed on to ReceiveAsync.
        /// </summary>
        private async Task HandleReceiveAsync(int count, SocketError socketError, Socket source) {
            SocketException error = null;
            if (socketError != SocketError.Success && GetKeepAlive()) {
                error = new SocketException((int)socketError);
                if (socketError == SocketError.OperationAborted
                    || socketError == SocketError.NetworkReset
                    || socketError == SocketError.ConnectionAborted
                    || socketError == SocketError.ConnectionReset) {
                    if (!suppressErrors) {
                        error = null;
                    }
                }
                if (error != null) {
                    lastError = new SshException(error);
                }
            }
            await ReceiveAsync(count, source);
        }

        /// <summary>
        /// Drops the driver and pending socket before the base disposal.
        /// </summary>
        public override void Dispose(bool disposing) {
            driver = null;
            pendingSocket = null;
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Starts a disconnect of the current socket without awaiting it, handing the task to
        /// TaskTracker.m, then clears socket, which ends the disconnect's polling loop and makes
        /// completions from the old socket ignored. The new socket waits in pendingSocket.
        /// </summary>
        public void ReplaceSocket(object newSocket) {
            TaskTracker.m(ReconnectAsync(false, false));
            socket = null;
            pendingSocket = (Socket)newSocket;
        }

        public object GetSocket() {
            return socket;
        }
        
        /// <summary>
        /// Re-enabling calls FlushNowAsync, which drains held bytes when closeStage is nonzero.
        /// </summary>
        public async Task SetAutoFlushAsync(bool enabled) {
            autoFlush = enabled;
            if (enabled) {
                await FlushNowAsync();
            }
        }
        
        public bool IsActive() {
            return active;           
        }
        
        public void SetActive(bool value) {
            active = value;
        }
        
        public bool IsSecure() {
            return secure;
        }
        
        public void SetSecure(bool value) {
            secure = value;
        }
        
        /// <summary>
        /// When true, RunIoLoopAsync first tries to cut a line ending in '\n' or '\r' before any
        /// delimiter or sized chunk.
        /// </summary>
        public bool HasPending() {
            return pending;
        }
        
        /// <summary>
        /// Like SetDelimiter, SetBufferSize and SetReadLimit, this starts FlushNowAsync through
        /// TaskTracker.m without awaiting when autoFlush is on, so buffered bytes are reframed
        /// under the new setting; that flush does nothing in close stage 0.
        /// </summary>
        public void SetPending(bool value) {
            pending = value;
            if (autoFlush) {
                TaskTracker.m(FlushNowAsync());
            }
        }
        
        public byte[] GetDelimiter() {
            return delimiter;
        }
        
        public void SetDelimiter(byte[] value) {
            delimiter = value;
            if (autoFlush) {
                TaskTracker.m(FlushNowAsync());
            }
        }
        
        public int GetBufferSize() {
            return bufferSize;
        }
        
        /// <summary>
        /// Grows the ring when size is at least its length: unread bytes are copied to the start of
        /// a size+1 array and the indices rebased. Example: length 65537, read 65530, write 3, size
        /// 100000 gives 10 unread, a 100001-byte array, read 0, write 10, and scan keeping its
        /// offset from read. A smaller size only lowers the chunk limit; the ring never shrinks.
        /// </summary>
        public void SetBufferSize(int size) {
            if (size >= buffer.Length) {
                int unread = WrapIndex(writePosition, -readPosition);
                int scanned = WrapIndex(scanPosition, -readPosition);
                byte[] grown = new byte[size + 1];
                CopyFromBuffer(grown, unread);
                buffer = grown;
                readPosition = 0;
                scanPosition = scanned;
                writePosition = unread;
            }
            bufferSize = size;
            if (autoFlush) {
                TaskTracker.m(FlushNowAsync());
            }
        }
        
        public int GetReadLimit() {
            return readLimit;
        }
        
        public void SetReadLimit(int limit) {
            readLimit = limit;
            if (autoFlush) {
                TaskTracker.m(FlushNowAsync());
            }
        }
        
        public bool IsClosing() {
            return isClosing;
        }
        
        /// <summary>
        /// Clearing stopRequested keeps an earlier stop request from triggering the post-drain
        /// disconnect in RunIoLoopAsync.
        /// </summary>
        public void SetClosing(bool value) {
            stopRequested = false;
            isClosing = value;
        }
        
        public bool IsReadingEnabled() {
            return readingEnabled;
        }

        public void SetReadingEnabled(bool value) {
            readingEnabled = value;
        }
        
        public int GetLastTransferred() {
            return lastTransferred;
        }

        public bool IsSkipFlush() {
            return skipFlush;
        }
        
        public void SetSkipFlush(bool value) {
            skipFlush = value;
        }
        
        public long GetBandwidthLimit() {
            return bandwidthLimit;
        }
        
        public void SetBandwidthLimit(long limit) {
            bandwidthLimit = limit;
        }
        
        public bool GetKeepAlive() {
            return keepAlive;
        }
        
        public void SetKeepAlive(bool value) {
            keepAlive = value;
        }
        
        /// <summary>
        /// Refreshes the snapshot from the attached filter; with none, returns the snapshot from
        /// the last detach, or null if there never was one.
        /// </summary>
        public Hashtable GetProperties() {
            if (filter != null) {
                filterProperties = filter.WX();
            }
            return filterProperties;
        }
        
        /// <summary>
        /// Copies at most the ring's contiguous free space at writePosition, so the copy never
        /// wraps, and returns how many bytes were taken; the caller must resend the rest. Example:
        /// 10 free and count 50 takes 10 and returns 10. It then drains with FlushAsync, which runs
        /// whatever closeStage is.
        /// </summary>
        public async Task<int> WriteBufferedAsync(byte[] data, int offset, int count) {
            int length = (int)Math.Min(count, GetFreeSpace());
            Array.Copy(data, offset, buffer, writePosition, length);
            driver.g(1, data, offset, length);
            writePosition = WrapIndex(writePosition, length);
            await FlushAsync();
            return length;
        }

        public Task FlushAsync() {
            return RunIoLoopAsync(false);
        }

        public Task FlushNowAsync() {
            return RunIoLoopAsync(true);
        }
        
        /// <summary>
        /// With reconnect true, connects through ConnectCoreAsync; when keepOpen, it then awaits
        /// driver.e() in a loop until closeStage becomes 1, failing with lastError or code 1120
        /// once socket and filter are both gone. On failure it detaches, reports the close if stage
        /// 2 was reached with bytes still buffered, and rethrows. With reconnect false it detaches,
        /// reports the close, then polls WaitForReadCycle(1) until socket is null.
        /// </summary>
        public async Task ReconnectAsync(bool reconnect, bool keepOpen) {
            if (reconnect) {   
                connectMode = keepOpen ? 0 : 1;
                isBusy = false;
                try {
                    SshException error = null;
                    try {
                        await ConnectCoreAsync();
                        if (connectMode == 0) {
                            while (!IsFinishing()) {
                                if (socket == null && filter == null) {
                                    if (lastError == null) {
                                        throw new SshException(1120, "Connection dropped by remote host.");
                                    }
                                    driver.g();
                                    throw lastError;
                                }
                                await driver.e();
                            }
                        }
                    } catch (SshException ex) {
                        error = ex;
                    }
                    if (error != null) {
                        // Taken before detaching so the check reflects the state at the failure.
                        bool notifyClosed = closeStage == 2 && HasData();
                        await DetachFilterAsync();
                        if (notifyClosed) {
                            await NotifyClosedAsync(lastError);
                        }
                        throw error;
                    }
                } finally {
                    if (ownsLock) {
                        readLock.Release();
                    }
                }
            } else {
                if (socket != null) {
                    SshException error = lastError;
                    await DetachFilterAsync();
                    // Only an error that appeared during detaching is examined: codes 995 and
                    // 10052 through 10054 are discarded, others reported. An error present before
                    // detaching is reported as is and left in lastError.
                    if (error == null && lastError != null) {
                        int code = lastError.m();
                        if (code == 995 || (code >= 10052 && code <= 10054)) {
                            lastError = null;
                        } else {
                            error = lastError;
                        }
                        lastError = null;
                    }
                    await NotifyClosedAsync(error);
                    // Loops until socket is cleared, as ReplaceSocket does.
                    while (socket != null) {
                        await WaitForReadCycle(1);
                    }
                }
            }
        }
        
        public Task WriteAsync(byte[] data) {
            return WriteRangeAsync(data, 0, data.Length);
        }
        
        /// <summary>
        /// Passes blocking as the flush flag, so in non-blocking mode the write needs isBusy set
        /// beforehand.
        /// </summary>
        public async Task WriteRangeAsync(byte[] data, int offset, int count) {
            if (socket == null) {
                throw new SshException(1117, "Action impossible while not connected.");
            }
            await SendCoreAsync(data, offset, count, 1, blocking);
        }
        
        public Task SendAsync(byte[] data, int offset, int count, int timeout) {
            return SendCoreAsync(data, offset, count, timeout, true);
        }
        
        /// <summary>
        /// With flushFlag and isBusy both false, closes the driver and throws 135. Otherwise isBusy
        /// is cleared, driver.g is called with 0, and the bytes go to the filter when one is
        /// attached, else to TransmitAsync.
        /// </summary>
        public async Task SendCoreAsync(byte[] data, int offset, int count, int timeout, bool flushFlag) {
            if (!isBusy && !flushFlag) {
                CloseDriver();
                throw new SshException(135, "Operation would block.");
            }
            isBusy = false;
            driver.g(0, data, offset, count);
            if (filter != null) {
                await filter.v(data, offset, count, timeout);
            } else {
                await TransmitAsync(data, offset, count, timeout, flushFlag);
            }
        }

        /// <summary>
        /// Copies length unread bytes from readPosition, in two pieces when they run past the array
        /// end. Example: length 65537, read 65530, length 10 copies 7 bytes from 65530, then 3 from
        /// 0. Callers must not ask for more than is unread.
        /// </summary>
        protected void CopyFromBuffer(byte[] target, int length) {
            if (writePosition > readPosition) {
                Array.Copy(buffer, readPosition, target, 0, length);
            } else if (readPosition + length <= buffer.Length) {
                Array.Copy(buffer, readPosition, target, 0, length);
            } else {
                Array.Copy(buffer, readPosition, target, 0, buffer.Length - readPosition);
                int remaining = length - (buffer.Length - readPosition);
                Array.Copy(buffer, 0, target, buffer.Length - readPosition, remaining);
            }
        }
        
        /// <summary>
        /// Tests the current scanPosition first, then steps by one, while at least separator.Length
        /// bytes remain from the test point. The size limit is tested before the match at each
        /// position, so reaching it returns exactly limit bytes with found still false. On a match
        /// the frame excludes the separator and scanPosition moves past it. Otherwise returns null,
        /// leaving scanPosition at the last tested spot so the next call resumes there.
        /// </summary>
        protected byte[] ReadDelimited(byte[] separator, ref bool found) {
            int next = scanPosition;
            int step = 0;
            int separatorLength = separator.Length;
            byte[] result = null;
            int limit = GetBufferSize();
            if (GetReadLimit() > 0) {
                limit = Math.Min(GetReadLimit(), limit);
            }
            while ((next = TryAdvance(scanPosition, step, separatorLength)) != -1) {
                scanPosition = next;
                if (limit > 0) {
                    if (WrapIndex(scanPosition, -readPosition) == limit) {
                        if (userBuffer != null) {
                            result = userBuffer;
                            driver.ayh = limit;
                        } else {
                            result = new byte[limit];
                        }
                        CopyFromBuffer(result, limit);
                        break;
                    }
                }

                int index = scanPosition;
                int matched = 0;
                while (matched < separatorLength && buffer[index] == separator[matched]) {
                    index = WrapIndex(index, 1);
                    matched++;
                }
                if (matched == separatorLength) {
                    // Example: read 0 and "\r\n" matched at 2 leaves index 4, so length is 4 - 0 -
                    // 2 = 2.
                    int length = WrapIndex(index, -readPosition) - separatorLength;
                    if (userBuffer != null) {
                        result = userBuffer;
                        driver.ayh = length;
                    } else {
                        result = new byte[length];
                    }
                    CopyFromBuffer(result, length);
                    scanPosition = index;
                    found = true;
                    break;
                }
                step = 1;
            }
            return result;
        }
        
        /// <summary>
        /// Returns position plus step, wrapped, when at least required bytes lie from there to
        /// writePosition, else -1; with required 0 it never fails.
        /// </summary>
        protected int TryAdvance(int position, int step, int required) {
            int next = WrapIndex(position, step);
            if (WrapIndex(writePosition, -next) >= required) {
                return next;
            }
            return -1;
        }
        
        /// <summary>
        /// Wraps once, so delta must stay within one buffer length. With length 65537, 65530 + 10
        /// gives 3, and WrapIndex(3, -65530) gives 10, the byte count from 65530 to 3, which is how
        /// unread counts are taken.
        /// </summary>
        protected int WrapIndex(int position, int delta) {
            int index = position + delta;
            if (index < 0) {
                index += buffer.Length;
            } else if (index >= buffer.Length) {
                index -= buffer.Length;
            }
            return index;
        }
        
        /// <summary>
        /// Returns the bytes before the first '\n' or '\r', moves scanPosition past it and records
        /// it in lastLineTerminator, so a "\r\n" pair leaves the '\n' for RunIoLoopAsync to skip.
        /// Without a terminator, returns null with scanPosition on the last byte checked.
        /// </summary>
        protected byte[] ReadLine() {
            int next = scanPosition;
            int step = 0;
            byte[] line = null;
            while ((next = TryAdvance(scanPosition, step, 1)) != -1) {
                scanPosition = next;
                int current = buffer[scanPosition];
                if (current == '\n' || current == '\r') {
                    scanPosition = WrapIndex(scanPosition, 1);
                    // The minus one drops the terminator: read 0 with '\r' at 2 gives scan 3 and
                    // length 2.
                    int length = WrapIndex(scanPosition, -readPosition) - 1;
                    if (userBuffer != null) {
                        line = userBuffer;
                        driver.ayh = length;
                    } else {
                        line = new byte[length];
                    }
                    CopyFromBuffer(line, length);
                    lastLineTerminator = current;
                    break;
                }
                step = 1;
            }
            return line;
        }

        /// <summary>
        /// Returns exactly limit bytes once that many are buffered; below that, returns everything
        /// buffered only when there is no delimiter, otherwise null so delimited framing can wait
        /// for more.
        /// </summary>
        protected byte[] ReadAvailable() {
            int limit = GetBufferSize();
            if (GetReadLimit() > 0) {
                limit = Math.Min(GetReadLimit(), limit);
            }
            if (WrapIndex(writePosition, -readPosition) >= limit) {
                byte[] chunk;
                if (userBuffer != null) {
                    chunk = userBuffer;
                    driver.ayh = limit;   
                } else {
                    chunk = new byte[limit];
                }
                CopyFromBuffer(chunk, limit);
                scanPosition = WrapIndex(readPosition, limit);
                return chunk;
            } else if (delimiter.Length == 0) {
                int available = WrapIndex(writePosition, -readPosition);
                byte[] rest;
                if (userBuffer != null) {
                    rest = userBuffer;
                    driver.ayh = available;   
                } else {
                    rest = new byte[available];
                }
                CopyFromBuffer(rest, available);
                scanPosition = writePosition;
                return rest;
            } else {
                return null;
            }
        }
        
        /// <summary>
        /// Contiguous free space from writePosition, keeping one slot empty. With length 65537:
        /// read 0, write 100 gives 65436; read 10, write 100 gives 65437 up to the array end; read
        /// 100, write 10 gives 89.
        /// </summary>
        protected int GetFreeSpace() {
            int free;
            if (writePosition >= readPosition) {
                free = buffer.Length - writePosition;
                if (readPosition == 0) {
                    free--;
                }
            } else {
                free = readPosition - writePosition - 1;
            }
            return free;
        }
        
        public bool HasData() {
            return readPosition != writePosition;
        }
        
        protected bool IsFinishing() {
            return closeStage == 1;
        }
        
        /// <summary>
        /// With a filter attached, awaits its WE() unless closeStage is 0 or 2, snapshots its
        /// properties and clears all filter state; DetachAsync runs whether or not a filter was
        /// attached.
        /// </summary>
        protected async Task DetachFilterAsync() {
            ChannelFilter current = filter;
            if (current != null) {
                if (closeStage != 0 && closeStage != 2) {
                    await current.WE();
                }
                filterProperties = current.WX();
                filter = null;
                carryBuffer = null;
                bufferReady = false;
                pendingSwap = false;
            }
            await DetachAsync();
        }
        
        /// <summary>
        /// Order: wake waiters in keep-open mode, call driver.h(0), report a null error, then reset
        /// if a socket is still current.
        /// </summary>
        protected async Task ShutdownAsync() {
            if (connectMode == 0) {
                ReleaseWaiters();
            }
            driver.h(0);
            await NotifyErrorAsync(null);
            if (socket != null) {
                await ResetAsync();
            }
        }
        
        /// <summary>
        /// Hands the error to driver.q only in keep-open mode and when driver.ado is null, then
        /// reports it and awaits ChannelHelper.k with lock object Y.
        /// </summary>
        protected async Task RaiseErrorAsync(SshException error) {
            if (connectMode == 0) {
                if (driver.ado == null) {
                    driver.q(error);
                }
            }
            await NotifyErrorAsync(error);
            await ChannelHelper.k(Y);
        }

        /// <summary>
        /// Returns at once without a limit; otherwise keeps awaiting driver.e() until the measured
        /// rate is no longer above bandwidthLimit.
        /// </summary>
        protected async Task ThrottleAsync() {
            long rate = GetTransferRate();
            if (rate < 0) {
                return;
            }
            while (rate > bandwidthLimit) {
                await driver.e();
                rate = GetTransferRate();
            }
        }
        
        /// <summary>
        /// With a filter attached, the bytes go to it, from the ring at readPosition when
        /// pendingSwap is set or from carryBuffer, and count becomes 0 so the ring does not grow.
        /// After DetachFilter the chunk is copied from carryBuffer to writePosition and the filter
        /// state dropped. Otherwise the count bytes already at writePosition are taken as the new
        /// data and only the index moves. A zero count moves a nonzero closeStage to 2; exceptions
        /// go to q.
        /// </summary>
        protected async Task ReceiveAsync(int count, Socket source) {
            if (source != socket) {
                return;
            }
            try {
                if (count > 0) {
                    totalBytes += count;
                    ChannelFilter current = filter;
                    if (current != null) {
                        if (pendingSwap) {
                            await current.D(buffer, readPosition, count);
                            pendingSwap = false;
                        } else {
                            byte[] carry = carryBuffer;
                            if (carry != null) {
                                await current.D(carry, 0, count);
                            }
                        }
                        count = 0;
                    }
                    if (bufferReady) {
                        if (carryBuffer != null) {
                            Array.Copy(carryBuffer, 0, buffer, writePosition, count);
                        } else {
                            count = 0;
                        }
                        bufferReady = false;
                        filter = null;
                        carryBuffer = null;
                    }
                    if (filter == null) {
                        driver.g(1, buffer, writePosition, count);
                    }
                    writePosition = WrapIndex(writePosition, count);
                    connected = true;
                } else if (closeStage != 0) {
                    closeStage = 2;
                }
                await FlushNowAsync();
            } catch (Exception ex) {
                q(ex);
            }
        }

        /// <summary>
        /// Drains while the socket stays the same. Each turn tries a line (when HasPending), then a
        /// delimited frame, then a sized or remaining chunk; a frame moves readPosition to
        /// scanPosition, reports its length to driver.h and goes through ReceiveDataAsync before
        /// the loop repeats. It stops when autoFlush is off or nothing can be framed.
        /// </summary>
        private async Task RunIoLoopAsync(bool flushOnly) {
            // FlushNowAsync does nothing in close stage 0; FlushAsync always drains.
            if (flushOnly && closeStage == 0) {
                return;
            }
            // A second caller finding a drain running wakes waiters and leaves its data to that
            // drain.
            await writeLock.WaitAsync(((ChannelBase)driver).t);
            if (readLoopActive) {
                writeLock.Release();
                ReleaseWaiters();
                return;
            }
            readLoopActive = true;
            writeLock.Release();
            try {
                Socket current = socket;
                while (current == socket) {
                    // A pending '\r' is resolved only once the next byte is buffered; if that byte
                    // is '\n', scan and read both skip it so a CRLF pair gives one line.
                    if (lastLineTerminator != -1) {
                        if (!HasData()) {
                            break;
                        }
                        if (lastLineTerminator == '\r' && buffer[scanPosition] == '\n') {
                            scanPosition = readPosition = TryAdvance(scanPosition, 1, 0);
                        }
                        lastLineTerminator = -1;
                    }
                    if (!autoFlush) {
                        break;
                    }
                    if (HasData()) {
                        byte[] data;
                        if (HasPending()) {
                            data = ReadLine();
                            if (data != null) {
                                readPosition = scanPosition;
                                driver.h(data == userBuffer ? driver.ayh : data.Length);
                                await ReceiveDataAsync(data, true);
                                continue;
                            }
                        }
                        if (delimiter.Length != 0) {
                            bool found = false;
                            data = ReadDelimited(delimiter, ref found);
                            if (data != null) {
                                readPosition = scanPosition;
                                driver.h(data == userBuffer ? driver.ayh : data.Length);
                                await ReceiveDataAsync(data, found);
                                continue;
                            }
                        }
                        data = ReadAvailable();
                        if (data != null) {
                            readPosition = scanPosition;
                            driver.h(data == userBuffer ? driver.ayh : data.Length);
                            await ReceiveDataAsync(data, false);
                            continue;
                        }
                    }
                    // In close stage 2, bytes that can no longer form a frame are discarded.
                    if (flushOnly && closeStage == 2) {
                        readPosition = scanPosition = writePosition;
                    }
                    break;
                }
            } finally {
                readLoopActive = false;
                // The post-drain disconnect waits until every buffered byte is consumed.
                if (isClosing && stopRequested && !HasData()) {
                    stopRequested = false;
                    await ReconnectAsync(false, false);
                }
            }
            // Once the ring is empty in close stage 2, the filter is detached and the close
            // reported with lastError, which is then cleared.
            if (flushOnly && closeStage == 2 && !HasData()) {
                await DetachFilterAsync();
                await NotifyClosedAsync(lastError);
                lastError = null;
            }
            if (flushOnly && closeStage == 1) {
                await OnConnectedAsync();
                ReleaseWaiters();
            }
        }

        /// <summary>
        /// Restarts the window when more than 60000 has passed since lastSampleTime, returns -1
        /// without a limit and 0 when no time has passed since sampleStart. Otherwise byteCounter
        /// is divided by the elapsed value over 1000: 5000 bytes over 2000 elapsed gives 2500.
        /// </summary>
        private long GetTransferRate() {
            long now = ArrayUtil.i();
            if (now - lastSampleTime > 60000) {
                lastSampleTime = sampleStart = now;
                byteCounter = 0;
            }
            if (bandwidthLimit <= 0) {
                return -1;
            }
            if (now - sampleStart <= 0) {
                return 0;
            }
            if (byteCounter < 0) {
                byteCounter = 0;
            }
            return (long)(byteCounter / ((now - sampleStart) / 1000d));
        }

        protected virtual bool CanRead() {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// ConnectCoreAsync, DetachAsync, OnConnectedAsync and TransmitAsync are reached from
        /// ReconnectAsync, DetachFilterAsync, RunIoLoopAsync and the send path, so a subclass must
        /// override them before those run.
        /// </summary>
        protected virtual Task ConnectCoreAsync() {
            throw new NotSupportedException();
        }

        protected virtual Task DetachAsync() {
            throw new NotSupportedException();
        }

        #endregion

        #region Public Methods

        public virtual Task OnConnectedAsync() {
            throw new NotSupportedException();
        }
        
        public virtual Task TransmitAsync(byte[] data, int offset, int count, int timeout, bool flushFlag) {
            throw new NotSupportedException();
        }

        public virtual async Task NotifyErrorAsync(SshException error) {
            await driver.UQ(error);   
        }
        
        public virtual async Task NotifyClosedAsync(SshException error) {
            if (driver != null) {
                await driver.UB(error);
            }
        }
        
        /// <summary>
        /// complete is true for a line or a found delimiter and false for a sized or remaining
        /// chunk; the frame goes through StringUtil.a before driver.u.
        /// </summary>
        public virtual async Task ReceiveDataAsync(byte[] data, bool complete) {
            await driver.u(StringUtil.a(data), complete);
        }
        
        public virtual void ReportError(SshException error) {
            driver.UX(error);
        }
        
        public virtual Task ResetAsync() {
            return driver.qw();
        }
        
        public virtual void CloseDriver() {
            driver.qS();
        }
        
        public virtual Task SendToDriverAsync(int channel, byte[] data) {
            return driver.f(channel, data);
        }
        
        /// <summary>
        /// Feeds bytes into the ring like WriteBufferedAsync but drains with FlushNowAsync, which
        /// does nothing in close stage 0.
        /// </summary>
        public async Task<int> ReadAsync(byte[] data, int offset, int count) {
            int length = (int)Math.Min(count, GetFreeSpace());
            Array.Copy(data, offset, buffer, writePosition, length);
            driver.g(1, data, offset, length);
            writePosition = WrapIndex(writePosition, length);
            await FlushNowAsync();
            return length;
        }

        /// <summary>
        /// transferred is stored only after TransmitAsync completes; SendCurrent uses it as the
        /// channel for SendToDriverAsync.
        /// </summary>
        public async Task SendChunkAsync(byte[] data, int offset, int count, int timeout, int transferred) {
            await TransmitAsync(data, offset, count, timeout, true);
            lastTransferred = transferred;
        }

        /// <summary>
        /// The returned task is not awaited.
        /// </summary>
        public void SendCurrent(byte[] data) {
            SendToDriverAsync(lastTransferred, data);
        }

        public void OnError(SshException error) {
        }

        public Task CompleteAsync() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the filter and sets bufferReady so ReceiveAsync copies the next chunk from
        /// carryBuffer into the ring; with finish and keepBuffered both set, it also moves to close
        /// stage 2.
        /// </summary>
        public void DetachFilter(bool finish) {
            bufferReady = true;
            pendingSwap = false;
            if (filter != null) {
                filterProperties = filter.WX();
            }
            filter = null;
            if (finish) {
                if (keepBuffered) {
                    closeStage = 2;
                }
            }
        }
        
        public Task CloseDriverAsync() {
            return driver.e();
        }
        
        public ChannelFilter GetFilter() {
            return filter;
        }

        public void SetKeepBuffered(bool value) {
            keepBuffered = value;
        }

        public bool IsKeepBuffered() {
            return keepBuffered;
        }

        public void SetFlushPending(bool value) {
            flushPending = value;
        }

        public bool IsFlushPending() {
            return flushPending;
        }

        /// <summary>
        /// Needs a current socket, which is switched to blocking. pendingSwap is set when nothing
        /// has been received yet, so that first chunk reaches the filter from the ring. After WF,
        /// receive handlers held on cancelWaiter are released through the thread pool. If data has
        /// already arrived, readLoopActive is cleared and OnConnectedAsync runs.
        /// </summary>
        public async Task AttachFilterAsync(ChannelFilter newFilter) {
            socket.Blocking = true;
            carryBuffer = new byte[5 * 4096];
            pendingSwap = !connected;
            bufferReady = false;
            filter = newFilter;
            await filter.WF(this);
            TaskCompletionSource<int> waiter = cancelWaiter;
            if (waiter != null) {
                Task.Run(() => { waiter.SetResult(0); });
                cancelWaiter = null;
            }
            if (connected) {
                readLoopActive = false;
                await OnConnectedAsync();
            }
        }

        /// <summary>
        /// With flushPending, asks the filter to finish through WE() and awaits driver.e() until
        /// filter is cleared, as DetachFilter does; without it, detaches at once. Afterwards
        /// socket.Blocking is set back to blocking.
        /// </summary>
        public async Task StopAsync() {
            if (filter != null) {
                if (flushPending) {
                    await filter.WE();
                } else {
                    filterProperties = filter.WX();
                    filter = null;
                    bufferReady = true;
                    pendingSwap = false;
                }
                while (filter != null) {
                    await driver.e();
                }
            }
            if (socket != null) {
                socket.Blocking = blocking;
            }
        }
        
        public bool IsConnected() {
            return connected;
        }

        public void SetConnected(bool value) {
            connected = value;
        }
        #endregion
    }
}
