/*
 * Uploads local data to remote files by reading fixed-size chunks and sending write requests. It
 * visits the open remote handles in turn, one chunk per handle per pass, until each reaches end of
 * input or fails. When dgt is empty, UploadFilesAsync opens a single source itself (a local file,
 * or the stream dft), resumes from offset dfu, and pipelines writes through pendingPackets so
 * replies are collected later. Otherwise jv supplies the handles and each write waits for its
 * reply. The other helpers check for interruption, canonicalize a path, test whether a remote path
 * exists, and refresh dgg.
 */
using System;
using System.Threading.Tasks;

namespace SftpClient
{
    internal sealed partial class SftpSession : SftpClientBase, ISftpOperations
    {
        private async Task UploadFilesAsync()
        {
            // pendingItems holds the handles still uploading. isSingleBatch makes a failure throw
            // instead of being reported through V. pendingPackets is non-null only while writes
            // are pipelined in the single-source case.
            PromptList pendingItems = new PromptList();
            bool isSingleBatch = false;
            PromptList pendingPackets = null;
            o();
            // With entries in dgt the handle list comes from jv; otherwise one transfer is set up
            // below and the request ids of its writes are queued rather than awaited.
            if (dgt.Count > 0)
                await jv(pendingItems);
            else
            {
                pendingPackets = new PromptList();
                isSingleBatch = true;
                // sizeCell is a one-element array so that V can hand back the local size alongside
                // the stream.
                long[] sizeCell = new long[1];
                CommandOutput localStream = null;
                try
                {
                    // A local file is opened only when no stream dft is supplied; with dft set,
                    // that stream is uploaded instead.
                    if (dft == null)
                        localStream = SftpFileHandle.V(dfq, sizeCell, dfu);
                }
                catch (SftpException openFailure)
                {
                    if (localStream != null)
                    {
                        try
                        {
                            localStream.Us();
                        }
                        catch (System.IO.IOException) { }
                    }
                    throw openFailure;
                }

                SftpFileHandle remoteFile = null;
                try
                {
                    // If opening the remote file fails, the local stream is closed. dft is closed
                    // only when awg is set, so a supplied stream otherwise stays open for its
                    // owner.
                    remoteFile = await E(dfo, dfu);
                }
                catch (SftpException copyFailure)
                {
                    if (localStream != null)
                    {
                        try
                        {
                            localStream.Us();
                        }
                        catch (System.IO.IOException) { }
                    }
                    if (dft != null && awg)
                    {
                        try
                        {
                            dft.Us();
                        }
                        catch (System.IO.IOException) { }
                    }
                    throw copyFailure;
                }

                try
                {
                    if (dft != null)
                    {
                        try
                        {
                            // Skipping dfu bytes of dft lines the read position up with the resume
                            // offset. A failed skip is reported through c with code 305 and the
                            // upload continues.
                            if (dfu > 0) dft.UE(dfu);
                        }
                        catch (System.IO.IOException)
                        {
                            c(305, "Failed to skip '" + dfu.ToString() + "' bytes for upload stream.");
                        }
                        remoteFile.p("", dft, awg);
                        try
                        {
                            // Expected total: when dfk is 4 it includes the skipped prefix. For
                            // example, UQ() 1000 and dfu 400 give 1400; otherwise 1000.
                            remoteFile.j(dft.UQ() + (dfk == 4 ? dfu : 0));
                        }
                        catch (System.IO.IOException) { }
                    }
                    else
                    {
                        remoteFile.p(dfq, localStream, true);
                        // The same rule for a local file: size 1000 and dfu 400 give 600 unless
                        // dfk is 4, which keeps 1000.
                        remoteFile.j(sizeCell[0] - (dfk == 4 ? 0 : dfu));
                    }
                    // With dfk 4, dfu is passed to p, the same call that later receives each
                    // chunk's byte count, so progress starts from the resume point.
                    if (dfk == 4) remoteFile.p(dfu);
                }
                catch (SftpException skipError)
                {
                    // On failure the remote handle is finished and closed via jy. Errors from that
                    // cleanup are dropped so the original exception is the one rethrown.
                    try
                    {
                        await remoteFile.pW();
                        await jy(remoteFile.p());
                    }
                    catch (SftpException) { }
                    throw skipError;
                }

                // d(0, ...) announces the transfer. dfu is reset so a later transfer does not
                // reuse the resume offset.
                pendingItems.Add(remoteFile);
                d(0, remoteFile.pp(), remoteFile.pk());
                dfu = 0;
                sizeCell = null;
                localStream = null;
                remoteFile = null;
            }

            // Code 32000 signals a lost connection, checked here and again before every chunk.
            if (oY() == false)
            {
                var message = "Connection closed unexpectedly.";
                throw new SftpException(32000, message);
            }

            try
            {
                // One buffer of dfw bytes serves every read; its contents are overwritten on each
                // pass.
                var buffer = new byte[dfw];
                while (true)
                {
                    var anyDone = false;
                    for (var itemIndex = 0; itemIndex < pendingItems.Count; itemIndex++)
                    {
                        if (oY() == false)
                        {
                            var connectionMessage = "Connection closed unexpectedly.";
                            throw new SftpException(32000, connectionMessage);
                        }
                        await Ry();
                        g();
                        var item = (SftpFileHandle)pendingItems[itemIndex];
                        // A handle whose V() is true is already finished. It only marks the pass
                        // as having done work, so the cleanup below removes it.
                        if (item.V())
                        {
                            anyDone = true;
                            continue;
                        }
                        // With t set, each handle carries a value from DateFormatter2 built with
                        // dgs, and it is refreshed after every chunk sent.
                        if (t == true && item.h() == null)
                            item.S((new DateFormatter2()).l(dgs));
                        SftpException itemError = null;
                        var reachedEnd = false;
                        byte[] chunk = null;
                        try
                        {
                            var bytesRead = await item.u().T(buffer, 0, buffer.Length);
                            if (!(bytesRead > 0))
                            {
                                // With t set, an empty read skips the handle for this pass instead
                                // of ending it while h() compares positive against
                                // DateFormatter2.p().
                                if (t == true && item.h().i(DateFormatter2.p()) > 0)
                                    continue;
                                reachedEnd = true;
                            }
                            if (!reachedEnd)
                            {
                                // The write request carries the remote handle id p(), the current
                                // offset a() and the data.
                                PacketBuffer writePacket = PathUtil.m(6);
                                writePacket.Rv(item.p());
                                writePacket.RK(item.a());
                                // When dfe is 1 and PathUtil.w accepts dgq and dgp, PathUtil.p
                                // rewrites the chunk and may change its length. Without t, the
                                // expected total d() moves by the difference: 100 bytes read
                                // becoming 104 adds 4.
                                if (dfe == 1 && PathUtil.w(dgq, dgp))
                                {
                                    var bytesBefore = bytesRead;
                                    chunk = PathUtil.p(buffer, dgq, dgp, bytesRead);
                                    bytesRead = chunk.Length;
                                    writePacket.e(chunk, 0, bytesRead);
                                    if (t == false) item.j(item.d() + (bytesRead - bytesBefore));
                                }
                                else
                                {
                                    writePacket.e(buffer, 0, bytesRead);
                                    // A separate copy is needed because the shared buffer is
                                    // overwritten by the next read, while d(...) below receives
                                    // chunk.
                                    chunk = new byte[bytesRead];
                                    Array.Copy(buffer, 0, chunk, 0, bytesRead);
                                }
                                // dfi is reset before each request so a status left by an earlier
                                // reply is not read as this one's.
                                dfi = 0;
                                if (pendingPackets != null)
                                {
                                    // Pipelined path: js sends without waiting and dge is queued.
                                    // Past 200 outstanding entries c(0) is awaited, then while dgc
                                    // has entries the oldest queued id's reply is read.
                                    await js(writePacket);
                                    pendingPackets.p(dge);
                                    if (pendingPackets.T() > 200)
                                    {
                                        await c(0);
                                    }
                                    while (dgc.Count > 0)
                                    {
                                        try
                                        {
                                            await k(101, 0, (int)pendingPackets[0], "Write remote file");
                                        }
                                        catch (SftpException writeError)
                                        {
                                            // Only the first reply error is kept. The id is
                                            // removed in finally even on failure, so the queue
                                            // always shrinks.
                                            if (itemError == null)
                                            {
                                                itemError = writeError;
                                            }
                                        }
                                        finally
                                        {
                                            pendingPackets.C(0);
                                        }
                                    }
                                }
                                else
                                {
                                    // Unpipelined path: i sends the request and waits for the
                                    // reply of type 101 before continuing.
                                    await i(writePacket, (byte)101, 0, "Write remote file");
                                }
                                // The offset advances by the bytes actually sent, which after a
                                // rewrite may differ from the bytes read.
                                item.d(item.a() + bytesRead);
                                item.p((long)bytesRead);
                                // Percent is f() over d() times 100: 250 of 1000 gives 25. It is
                                // -1 when d() is 0 or t is set.
                                var percent = !(item.d() == 0 || t == true) ? (int)((double)item.f() / (double)item.d() * 100d) : -1;
                                var continueFlag = new bool[1];
                                // d fills continueFlag; a true value ends this handle's upload
                                // just as end of input does.
                                d(0, item.pp(), item.pk(), item.f(), percent, chunk, continueFlag);
                                reachedEnd = continueFlag[0];
                                if (t == true)
                                    item.S((new DateFormatter2()).l(dgs));
                                writePacket = null;
                                continueFlag = null;
                            }
                        }
                        catch (SftpException readError)
                        {
                            itemError = readError;
                        }
                        catch (System.IO.IOException readIoError)
                        {
                            // A local read failure becomes an SftpException with code 305.
                            var errorText = "Cannot read LocalFile: " + SftpException.V(readIoError);
                            itemError = new SftpException(305, errorText);
                            errorText = null;
                        }
                        PacketBuffer timesPacket = null;
                        // On end or error the handle is finished with pW and its queued replies
                        // are drained, keeping the first error. jy then closes the remote handle.
                        // pendingPackets becomes null, so later writes wait for replies. jK builds
                        // the times request only for a clean end with dgm set.
                        if (reachedEnd || itemError != null)
                        {
                            anyDone = true;
                            if (itemError == null & reachedEnd && dgm)
                                timesPacket = jK(item);
                            await item.pW();
                            try
                            {
                                while (pendingPackets != null && pendingPackets.Count > 0)
                                {
                                    try
                                    {
                                        await k(101, 0, (int)pendingPackets[0], "Write remote file");
                                    }
                                    catch (SftpException cleanupError)
                                    {
                                        if (itemError == null)
                                        {
                                            itemError = cleanupError;
                                        }
                                    }
                                    finally
                                    {
                                        pendingPackets.C(0);
                                    }
                                }

                                pendingPackets = null;
                                await jy(item.p());
                            }
                            catch (SftpException finalError)
                            {
                                itemError = finalError;
                            }
                        }
                        if (itemError != null)
                        {
                            // In single-source mode the error propagates. Otherwise V reports the
                            // code, message and names, and the other handles continue.
                            if (isSingleBatch)
                                throw itemError;
                            else
                                V(itemError.m(), itemError.q(), item.pp(), item.pk());
                        }
                        else if (reachedEnd)
                        {
                            if (timesPacket != null)
                            {
                                // Failing to set remote times is reported through c with code 1100
                                // and does not fail the finished upload, which T(1, ...) then
                                // reports.
                                try
                                {
                                    await i(timesPacket, (byte)101, 0, "Set file properties");
                                }
                                catch (Exception timesError)
                                {
                                    c(1100, "Failed to set remote file times. (" + SftpException.V(timesError) + ")");
                                }
                            }
                            T(1, item.pp(), item.pk());
                        }
                        item = null;
                        itemError = null;
                        chunk = null;
                        timesPacket = null;
                    }
                    var cleanupIndex = 0;
                    // Finished handles are removed in place. The index advances only when nothing
                    // was removed, so no entry is skipped.
                    while (anyDone && cleanupIndex < pendingItems.Count)
                    {
                        var listItem = (SftpFileHandle)pendingItems[cleanupIndex];
                        if (listItem.V())
                            pendingItems.C(cleanupIndex);
                        else
                            cleanupIndex++;
                    }
                    // Without pipelining, c(0) and jv run after every pass, giving jv the chance
                    // to add handles to the list.
                    if (pendingPackets == null)
                    {
                        await c(0);
                        await jv(pendingItems);
                    }
                    // The loop ends once no handle remains. isSingleBatch, once cleared by a
                    // second handle, stays cleared.
                    if (!(pendingItems.Count > 0))
                        break;
                    isSingleBatch = isSingleBatch && !(pendingItems.Count > 1);
                }
                buffer = null;
            }
            finally
            {
                // jt receives the list on every exit, including after an exception.
                await jt(pendingItems);
            }
        }

        /// <summary>
        /// Only when dgr is set: ChannelDictionary.A is awaited on Y, then code 301 is thrown if
        /// dfh is true.
        /// </summary>
        private async Task CheckInterruptAsync()
        {
            if (dgr)
            {
                await ChannelDictionary.A(((GlobalSettings)this).Y, 0);
                if (dfh == true)
                    throw (new SftpException(301, "Interrupted."));
            }
        }

        private async Task<string> CanonicalizePathAsync(string inputPath)
        {
            // Request type 16 carries the path encoded with Z(). H is appended as a byte only when
            // it is 2 or 3.
            PacketBuffer packet = PathUtil.m(16);
            packet.C(inputPath, ((GlobalSettings)this).Z());
            if (H == 2 || H == 3)
                packet.Z((byte) H);
            PacketBuffer resolved = await this.i(packet, (byte) 104, 2, "Canonicalize path");
            // A reply whose status leaves dfi at 2 means the path does not exist, reported as code
            // 1106.
            if (dfi == 2)
            {
                var errorMessage = "Cannot resolve path \"" + inputPath + "\": path does not exist.";
                throw (new SftpException(1106, errorMessage));
            }
            resolved.ob();
            inputPath = resolved.RP(((GlobalSettings)this).Z());
            // The result always ends with KexAlgorithms.A, appended when missing, so callers can
            // join names onto it directly.
            if (inputPath.EndsWith(KexAlgorithms.A, StringComparison.Ordinal) == false)
                inputPath += KexAlgorithms.A;
            return inputPath;
        }

        private async Task<bool> RemoteFileExistsAsync()
        {
            // Tests the remote target dfo through je.
            return await je(dfo);
        }

        private async Task<bool> RemotePathExistsAsync(string remotePath)
        {
            // Without a connection the path counts as absent and no request is sent.
            if (oY() == false)
                return false;
            // A path not starting with PathUtil.K(dgk, GlobalSettings.V) is joined onto dfn
            // through PathUtil.b.
            if (remotePath.StartsWith(PathUtil.K(dgk, GlobalSettings.V), StringComparison.Ordinal) == false)
                remotePath = PathUtil.b(dgk, dfn, remotePath);
            var requestPacket = PathUtil.m(17);
            requestPacket.C(remotePath, ((GlobalSettings)this).Z());
            // When dfd is 4 or more the request gains an extra 0 field via RT.
            if (!(dfd < 4))
                requestPacket.RT(0);
            PacketBuffer resultPacket = await this.i(requestPacket, (byte) 105, 2, "Get file properties");
            PacketBuffer responsePacket = resultPacket;
            resultPacket = null;
            // A status reply (101) counts as existing unless dfi is 2, so other status codes yield
            // true. An attributes reply (105) yields true, and any other type false.
            if (KeyExchangeAlgorithm.qj(responsePacket) == 101)
                return dfi != 2;
            return KeyExchangeAlgorithm.qj(responsePacket) == 105;
        }

        private async Task EnsureInfoAsync()
        {
            // When dhe is set, dgg is refreshed from dha.QI(false); otherwise j(13) is awaited
            // instead.
            if (dhe)
            {
                FileAttributes info = await dha.QI(false);
                dgg = info;
                info = null;
            }
            else
            {
                await j(13);
            }
        }
    }
}
