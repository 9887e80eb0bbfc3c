/*
 * Drives remote file operations over an SFTP channel as small resumable state machines that keep
 * their progress in an SftpChannelState. Each step method reads RequestCounter: 0 sends a request
 * and records its id, 2 (or 4) consumes the queued reply, 11 marks completion, and 99 marks a
 * state already released. A call that finds no reply queued waits for channel data and returns
 * with the counter unchanged, so a later call with the same state resumes at the reply check. Any
 * failure is wrapped as an SftpException, reported, and forced to 11 so the state is still
 * released. The short wrapper methods build a state with CreateState, fill its inputs and hand it
 * to RunAsync.
 */
using System;

namespace SftpClient
{
    internal sealed partial class FileDownloader : FileClientBase
    {
        /// <summary>
        /// Opens a remote file in two steps: it sends an open request built from the state's host
        /// name, user name and flags, then checks the reply and keeps the returned bytes in
        /// HostKey, the same field CloseFileHandleAsync writes into its close packet.
        /// </summary>
        public async System.Threading.Tasks.Task OpenFileAsync(SftpChannelState state)
        {
            try
            {
                // A local copy of the counter lets step 0 fall straight into step 2 in the same
                // call, where the reply check usually finds nothing queued yet.
                int step = state.RequestCounter;

                if (step == 0)
                {
                    // The third argument is 4 when IsDebug is set and 3 otherwise; the remaining
                    // arguments pass through unchanged from the state, the openFlags field and the
                    // channel's option.
                    PacketBuffer packet = PathUtil.CreateOpenPacket(state.HostName, state.UserName, state.IsDebug ? 4 : 3, 0L, openFlags, state.ExitCode, state.IsClosing, state.IsEncrypted, "\\", ((GlobalSettings)GetChannel()).GetOption());

                    int requestId = await SendPacketAsync(packet);

                    state.AddRequestId(requestId);
                    // The id is recorded before the counter moves on, so the reply step can peek
                    // it and match it against the reply.
                    state.RequestCounter = 2;
                    step = 2;
                }

                if (step == 2)
                {
                    if (state.PendingPacketCount() == 0)
                    {
                        // no response received yet
                        await GetChannel().WaitForDataAsync();
                    }
                    else // received response
                    {
                        int responseId = state.PeekRequestId();
                        PacketBuffer response = state.PeekPacket();

                        // Checks that the reply matches the recorded id and is of type 102; when
                        // it does not, an exception reaches the catch below, so the id and packet
                        // are never dequeued on that path.
                        await CheckResponseAsync(response, 102, 0, responseId, "Open remote file");

                        state.HostKey = response.ReadBytes();
                        state.RemoveRequestId();
                        state.DequeuePacket();
                        // Setting 11 instead of returning lets the shared tail below release the
                        // state in this same call.
                        state.RequestCounter = 11;
                    }
                }
            }
            catch (Exception ex)
            {
                // Non-SFTP exceptions are wrapped so the report and LastException always carry an
                // SftpException code and message.
                if (ex is SftpException sftpError) state.LastException = sftpError;
                else state.LastException = new SftpException(ex);

                diagnostics.ReportError(state.Owner, state.LastException.GetCode(), state.LastException.GetMessage(), state.Fingerprint, state.UserName);
                state.RequestCounter = 11;
            }

            // Both the success path and the error path reach 11; moving to 99 before ReleaseState
            // marks the state as finished.
            if (state.RequestCounter == 11)
            {
                state.RequestCounter = 99;
                ReleaseState(state);
            }
        }

        /// <summary>
        /// Sends the buffered pendingData through a kind-25 state and clears the buffer only after
        /// RunAsync returns, so an exception from RunAsync leaves the data in place.
        /// </summary>
        public async System.Threading.Tasks.Task FlushPendingDataAsync()
        {
            SftpChannelState state = CreateState(25);

            state.HostKey = pendingData;

            await RunAsync(state);

            pendingData = null;
        }

        /// <summary>
        /// Same as FlushPendingDataAsync but with caller-supplied bytes and no buffer to clear.
        /// </summary>
        public async System.Threading.Tasks.Task WriteDataAsync(byte[] data)
        {
            SftpChannelState state = CreateState(25);

            state.HostKey = data;

            await RunAsync(state);
        }

        /// <summary>
        /// Closes a handle by sending a type-4 packet that carries the HostKey bytes, then waits
        /// for a type-101 reply with the matching id.
        /// </summary>
        public async System.Threading.Tasks.Task CloseFileHandleAsync(SftpChannelState state)
        {
            try
            {
                int step = state.RequestCounter;

                if (step == 0)
                {
                    PacketBuffer packet = PathUtil.CreatePacket(4);
                    packet.WriteBytes(state.HostKey);

                    int requestId = await SendPacketAsync(packet);

                    state.AddRequestId(requestId);
                    state.RequestCounter = 2;
                    step = 2;
                }

                if (step == 2)
                {
                    if (state.PendingPacketCount() == 0)
                    {
                        // did not receive FXP_STATUS
                        await GetChannel().WaitForDataAsync();
                    }
                    else // received response
                    {
                        int responseId = state.PeekRequestId();
                        PacketBuffer response = state.PeekPacket();

                        await CheckResponseAsync(response, 101, 0, responseId, "Close Handle");

                        state.RemoveRequestId();
                        state.DequeuePacket();
                        state.RequestCounter = 11;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is SftpException sftpError) state.LastException = sftpError;
                else state.LastException = new SftpException(ex);

                diagnostics.ReportError(state.Owner, state.LastException.GetCode(), state.LastException.GetMessage(), state.Fingerprint, state.UserName);
                state.RequestCounter = 11;
            }

            if (state.RequestCounter == 11)
            {
                state.RequestCounter = 99;
                ReleaseState(state);
            }
        }

        /// <summary>
        /// Queries disk space for the path in HostName: it tries the statvfs extension first and
        /// falls back to the space-available extension when that fails, leaving the results in the
        /// freeSpace and totalSpace fields.
        /// </summary>
        public async System.Threading.Tasks.Task GetStatVfsAsync(SftpChannelState state)
        {
            try
            {
                int step = state.RequestCounter;

                if (step == 0)
                {
                    PacketBuffer packet = PathUtil.CreatePacket(200);
                    packet.WriteString("statvfs@openssh.com");
                    packet.WriteEncodedString(state.HostName, ((SessionBase)this).GetCharset());

                    int requestId = await SendPacketAsync(packet);

                    state.AddRequestId(requestId);
                    state.RequestCounter = 2;
                    step = 2;
                }

                if (step == 2)
                {
                    if (state.PendingPacketCount() == 0)
                    {
                        // no response received yet
                        await GetChannel().WaitForDataAsync();
                    }
                    else // received response
                    {
                        int responseId = state.PeekRequestId();
                        PacketBuffer response = state.PeekPacket();

                        try
                        {
                            // An SftpException here is caught locally, so a rejected statvfs leads
                            // to the fallback instead of the error report; any other exception
                            // still goes to the outer catch.
                            await CheckResponseAsync(response, 201, 0, responseId, "Statvfs");

                            long blockSize = 0;
                            long totalBlocks = 0;
                            long freeBlocks = 0;

                            // The reply holds eleven 64-bit values; only the first (block size),
                            // third (total blocks) and fourth (free blocks) are kept, and every
                            // value is still read in order.
                            blockSize = response.ReadInt64();
                            response.ReadInt64();
                            totalBlocks = response.ReadInt64();
                            freeBlocks = response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();
                            response.ReadInt64();

                            // Sizes are block counts times block size, for example 1000 free
                            // blocks of 4096 bytes give 4,096,000 bytes.
                            freeSpace = freeBlocks * blockSize;
                            totalSpace = totalBlocks * blockSize;

                            state.RemoveRequestId();
                            state.DequeuePacket();
                            state.RequestCounter = 11;
                            step = 11;
                        }
                        catch (SftpException ex)
                        {
                            // The statvfs failure is logged only at debug level and stored in
                            // LastException, which selects the fallback below.
                            freeSpace = totalSpace = 0;
                            diagnostics.ReportDebug(ex.GetHashCode(), ex.GetMessage());
                            state.LastException = ex;
                        }

                        // Reached only when parsing failed: the consumed reply is still removed so
                        // the next reply matches the next request id.
                        if (step != 11)
                        {
                            state.RemoveRequestId();
                            state.DequeuePacket();

                            if (state.LastException != null)
                            {
                                state.RequestCounter = 3;
                                step = 3;
                            }
                            else
                            {
                                state.RequestCounter = 11;
                                step = 11;
                            }
                        }
                    }
                }

                // Runs in the same call right after step 2 selects it, sending the second query
                // for the same path.
                if (step == 3)
                {
                    // "space-available"
                    PacketBuffer packet = PathUtil.CreatePacket(200);
                    packet.WriteString("space-available");
                    packet.WriteEncodedString(state.HostName, ((SessionBase)this).GetCharset());

                    int requestId = await SendPacketAsync(packet);

                    state.AddRequestId(requestId);
                    state.RequestCounter = 4;
                    step = 4;
                }

                if (step == 4)
                {
                    if (state.PendingPacketCount() == 0)
                    {
                        // no response received yet
                        await GetChannel().WaitForDataAsync();
                    }
                    else // received response
                    {
                        int responseId = state.PeekRequestId();
                        PacketBuffer response = state.PeekPacket();

                        try
                        {
                            await CheckResponseAsync(response, 201, 0, responseId, "Query avaliable space");

                            long totalBytes = 0, freeBytes = 0, totalAvailable = 0, freeAvailable = 0;
                            totalBytes = response.ReadInt64();
                            freeBytes = response.ReadInt64();
                            totalAvailable = response.ReadInt64();
                            freeAvailable = response.ReadInt64();
                            response.ReadInt32();

                            // A value of zero or less in the first pair falls back to the second
                            // pair, for example freeBytes 0 and freeAvailable 5000 give freeSpace
                            // 5000.
                            freeSpace = freeBytes > 0 ? freeBytes : freeAvailable;
                            totalSpace = totalBytes > 0 ? totalBytes : totalAvailable;
                            // Clearing the statvfs error here keeps step 11 from throwing once the
                            // fallback has succeeded.
                            state.LastException = null;
                        }
                        catch (SftpException ex)
                        {
                            freeSpace = totalSpace = 0;
                            state.LastException = ex;
                        }

                        state.RemoveRequestId();
                        state.DequeuePacket();

                        state.RequestCounter = 11;
                        step = 11;
                    }
                }

                if (step == 11)
                {
                    // Rethrowing sends a failure that is still stored to the outer catch, which
                    // reports it and releases the state.
                    if (state.LastException != null) throw state.LastException;
                }
            }
            catch (Exception ex)
            {
                if (ex is SftpException sftpError) state.LastException = sftpError;
                else state.LastException = new SftpException(ex);

                diagnostics.ReportError(state.Owner, state.LastException.GetCode(), state.LastException.GetMessage(), state.Fingerprint, state.UserName);
                state.RequestCounter = 11;
            }

            if (state.RequestCounter == 11)
            {
                state.RequestCounter = 99;
                ReleaseState(state);
            }
        }

        /// <summary>
        /// Builds a kind-16 state for currentPath; with skipRequest it returns the new state's
        /// Owner without sending anything, otherwise it runs the request and returns an empty
        /// string.
        /// </summary>
        public async System.Threading.Tasks.Task<string> ResolvePathAsync(bool skipRequest)
        {
            SftpChannelState state = CreateState(16);
            state.HostName = currentPath;

            if (!skipRequest) await RunAsync(state);
            else return state.Owner;

            return "";
        }

        public async System.Threading.Tasks.Task<string> GetFlaggedPathAsync(bool primary, bool skipRequest)
        {
            // primary selects state kind 4 and otherwise kind 5; the return values follow the same
            // rule as ResolvePathAsync.
            SftpChannelState state = CreateState(primary ? 4 : 5);

            if (!skipRequest) await RunAsync(state);
            else return state.Owner;

            return "";
        }

        public async System.Threading.Tasks.Task<string> GetCanonicalPathAsync(bool skipRequest)
        {
            // Uses state kind 3 with no path set, and the same return rule as ResolvePathAsync.
            SftpChannelState state = CreateState(3);

            if (!skipRequest) await RunAsync(state);
            else return state.Owner;

            return "";
        }
    }
}
