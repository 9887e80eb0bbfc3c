/*
 * Downloads one remote file over SFTP as a resumable state machine kept in the job's
 * RequestCounter, so each call to DownloadAsync resumes where the previous call stopped. The
 * states prepare the local target, request the remote file's properties, open a handle, pipeline
 * read requests, pass each reply's data to the sink and close the handle. Each waiting state
 * returns as soon as no reply is queued and expects to be called again. Any failure is stored in
 * LastException and routes the job to state 11, the single cleanup and reporting path, which ends
 * at 99.
 */
using nsoftware.IPWorksSSH;
using System;
using System.Threading.Tasks;

namespace SftpClient {
    internal sealed partial class FileDownloader : FileClientBase {

        private async Task DownloadAsync(SftpChannelState job) {
            try {
                // An error stored by an earlier call is rethrown here so it passes through the
                // outer catch and reaches cleanup instead of the job resuming.
                if (job.LastException != null)
                    throw job.LastException;
                bool running = true;
                while (running) {
                    switch (job.RequestCounter) {
                        case 0: {
                            SftpException captured = null;
                            try {
                                // Reads start at Position, so a StartByte above zero resumes part
                                // way through the file.
                                job.WriteOffset = job.Position;
                                if (job.InputStream != null) {
                                    job.DisposeStreams = drp.YX();
                                } else if (job.Fingerprint.Length > 0) {
                                    PathInfo targetFile = new PathInfo(job.Fingerprint);
                                    // With IsClosing false, an existing local file is rejected
                                    // when starting from byte 0; with Position above 0, the file
                                    // must already exist.
                                    if (!job.IsClosing && targetFile.a() && job.Position == 0)
                                        throw new SftpException(1108, "Cannot download file: LocalFile exists and Overwrite is set to false.");
                                    if (job.Position > 0 && !targetFile.a())
                                        throw new SftpException(1107, "Cannot download file: LocalFile does not exist and StartByte > 0");
                                    try {
                                        // The second argument is true unless IsClosing is set and
                                        // Position is 0.
                                        job.InputStream = new LocalFileSink(job.Fingerprint, !job.IsClosing || job.Position > 0);
                                    } catch (System.IO.IOException ioError) {
                                        throw new SftpException(306, "Cannot create file: " + SftpException.V(ioError));
                                    }
                                }
                            } catch (SftpException failure) {
                                captured = failure;
                            }
                            // Setup errors close the job first; a failure during close is
                            // swallowed so the original error is the one rethrown.
                            if (captured != null) {
                                try {
                                    await job.CloseAsync();
                                } catch (SftpException) {
                                }
                                throw captured;
                            }
                            string[] tags = new string[] { "" };
                            drp.o(job.Owner, 1, job.Fingerprint, job.UserName, job.HostName, tags);
                            drv = 0;
                            job.RequestCounter = 1;
                            break;
                        }
                        case 1: {
                            string remotePath = job.UserName;
                            // A path that does not start with the prefix from PathUtil.K is
                            // combined with HostName first.
                            if (!remotePath.StartsWith(PathUtil.K(job.IsEncrypted, "\\"), StringComparison.Ordinal))
                                remotePath = PathUtil.b(job.IsEncrypted, job.HostName, remotePath);
                            // IsReadOnly selects between packet types 7 and 17 for the properties
                            // request.
                            PacketBuffer request = PathUtil.m(job.IsReadOnly ? (byte)7 : (byte)17);
                            request.C(remotePath, ((GlobalSettings)Jg()).Z());
                            // The extra 65535 value is appended only when field c is at least 4.
                            if (c >= 4)
                                request.RT(65535);
                            // NM sends the packet and returns its request id; the id is queued so
                            // the matching reply can be checked in the next state.
                            job.AddRequestId(await NM(request));
                            job.RequestCounter = 2;
                            break;
                        }
                        case 2: {
                            // With no reply queued yet, the method awaits Jg().e() and returns;
                            // RequestCounter stays 2, so the next call retries this state.
                            if (job.PendingPacketCount() == 0) {
                                await Jg().e();
                                return;
                            }
                            int propsId = job.PeekRequestId();
                            PacketBuffer propsResponse = job.PeekPacket();
                            await YY(propsResponse, 105, 0, propsId, "Get file properties");
                            job.Logger = new FileAttributes(propsResponse, c);
                            if (job.Logger != null)
                                job.BytesSent = job.Logger.egh;
                            job.RemoveRequestId();
                            job.DequeuePacket();
                            job.RequestCounter = 3;
                            break;
                        }
                        case 3: {
                            PacketBuffer openRequest = PathUtil.T(job.HostName, job.UserName, 3, job.Position, c, job.ExitCode, job.IsClosing, job.IsEncrypted, "\\", ((GlobalSettings)Jg()).Z());
                            job.AddRequestId(await NM(openRequest));
                            job.RequestCounter = 4;
                            break;
                        }
                        case 4: {
                            if (job.PendingPacketCount() == 0) {
                                await Jg().e();
                                return;
                            }
                            int openId = job.PeekRequestId();
                            PacketBuffer openResponse = job.PeekPacket();
                            await YY(openResponse, 102, 0, openId, "Open remote file");
                            // The handle from the open reply is kept in PrivateKey and passed to
                            // every read and close request.
                            job.PrivateKey = openResponse.oK();
                            job.RemoveRequestId();
                            job.DequeuePacket();
                            job.RequestCounter = 5;
                            break;
                        }
                        case 5: {
                            // ChunkSize caps the number of outstanding read requests. When
                            // BytesSent is 0, exactly one request is sent per pass.
                            while ((job.RequestIdCount() < job.ChunkSize && job.WriteOffset < job.BytesSent) || job.BytesSent == 0) {
                                // Each request is RetryAttempt bytes, capped at what remains. For
                                // example, with BytesSent 100000, WriteOffset 90000 and
                                // RetryAttempt 32768, the chunk is 10000 and WriteOffset reaches
                                // 100000, ending the loop.
                                int chunkSize = (int)(job.BytesSent == 0 || job.RetryAttempt < job.BytesSent - job.WriteOffset ? job.RetryAttempt : job.BytesSent - job.WriteOffset);
                                PacketBuffer chunkRequest = PathUtil.y(job.PrivateKey, job.WriteOffset, chunkSize);
                                int chunkId = await NM(chunkRequest);
                                // WriteOffset advances when a request is sent, not when its data
                                // arrives.
                                job.WriteOffset += chunkSize;
                                job.AddRequestId(chunkId);
                                if (job.BytesSent == 0)
                                    break;
                            }
                            job.RequestCounter = 6;
                            break;
                        }
                        case 6: {
                            if (job.PendingPacketCount() == 0) {
                                await Jg().e();
                                return;
                            }
                            int readId = job.PeekRequestId();
                            PacketBuffer readResponse = job.PeekPacket();
                            await YY(readResponse, 103, 1, readId, "Read remote file");
                            job.RemoveRequestId();
                            job.DequeuePacket();
                            bool[] eofFlags = null;
                            // A reply starting with type 103 carries data; otherwise only the
                            // status case with code 1 is handled.
                            if (readResponse.T(0) == 103) {
                                bool truncated = false;
                                int readLength = readResponse.ob();
                                byte[] data = readResponse.RU(readLength);
                                // Data is cut to FileSize when set. With FileSize 1000, 900 bytes
                                // already received and 200 arriving, only 100 are kept, and
                                // truncated marks the end.
                                if (job.FileSize > 0 && data.Length + job.ProtocolVersion > job.FileSize) {
                                    data = FileHelper.h(data, 0, (int)(job.FileSize - job.ProtocolVersion));
                                    truncated = true;
                                }
                                // ProtocolVersion counts bytes actually delivered, unlike
                                // WriteOffset.
                                job.ProtocolVersion += data.Length;
                                CommandOutput sink = job.InputStream;
                                if (sink != null) {
                                    try {
                                        // When ExitCode is 1 and PathUtil.w accepts Signature and
                                        // PublicKey, data goes through PathUtil.l; otherwise it is
                                        // written with UQ.
                                        if (job.ExitCode == 1 && PathUtil.w(job.Signature, job.PublicKey))
                                            await PathUtil.l(sink, data, job.PublicKey, job.Signature);
                                        else
                                            sink.UQ(data);
                                    } catch (System.IO.IOException) {
                                        throw;
                                    }
                                }
                                // Progress is a percentage of BytesSent: 50000 of 200000 gives 25.
                                // When the size is unknown, it is -1.
                                int progress = job.BytesSent != 0 ? (int)((double)job.ProtocolVersion / job.BytesSent * 100) : -1;
                                eofFlags = new bool[] { truncated };
                                drp.o(job.Owner, 1, job.Fingerprint, job.UserName, job.HostName, (long)job.ProtocolVersion, progress, data, eofFlags);
                            } else if (QH(readResponse) == 101 && readResponse.K(5) == 1) {
                                job.RequestCounter = 7;
                                break;
                            }
                            // Outstanding replies keep the job in state 6 until all have been
                            // consumed.
                            if (job.RequestIdCount() != 0)
                                return;
                            // After the last reply, truncation or reaching BytesSent moves to
                            // close; otherwise state 5 sends the next batch of reads.
                            job.RequestCounter = eofFlags[0] || job.WriteOffset == job.BytesSent ? 7 : 5;
                            break;
                        }
                        case 7: {
                            // The close request, type 4, carries the handle stored in state 4.
                            PacketBuffer closeRequest = PathUtil.m(4);
                            closeRequest.Rv(job.PrivateKey);
                            job.AddRequestId(await NM(closeRequest));
                            job.RequestCounter = 8;
                            break;
                        }
                        case 8: {
                            if (job.PendingPacketCount() == 0) {
                                await Jg().e();
                                return;
                            }
                            int closeId = job.PeekRequestId();
                            PacketBuffer closeResponse = job.PeekPacket();
                            await YY(closeResponse, 101, 0, closeId, "Close file handle");
                            job.RemoveRequestId();
                            job.DequeuePacket();
                            // State 11 ends the loop through the default case and runs the cleanup
                            // below.
                            job.RequestCounter = 11;
                            break;
                        }
                        default:
                            running = false;
                            break;
                    }
                }
            } catch (Exception failure) {
                // Other exception types are wrapped so LastException is always an SftpException
                // with a code and text.
                job.LastException = failure as SftpException ?? new SftpException(failure);
                drp.s(job.Owner, job.LastException.m(), job.LastException.q(), job.Fingerprint, job.UserName);
                job.RequestCounter = 11;
            }

            // Only a job routed to state 11 is cleaned up; a job that returned to wait keeps its
            // state for the next call.
            if (job.RequestCounter != 11)
                return;

            await job.CloseAsync();
            // For error 1103 only, d() is called on a PathInfo for the Fingerprint path after the
            // job is closed.
            if (job.LastException != null && job.LastException.m() == 1103) {
                PathInfo cleanupFile = new PathInfo(job.Fingerprint);
                cleanupFile.d();
            }
            drp.k(job.Owner, 1, job.Fingerprint, job.UserName, job.HostName);
            // V receives the J, F and U values from the fetched attributes, only when
            // IsAuthenticated is set and attributes were read.
            if (job.IsAuthenticated && job.Logger != null)
                V(job.Fingerprint, job.Logger.J, job.Logger.F, job.Logger.U);
            if (!FileHelper.ES(job.Owner)) {
                // A code of 0 with empty text is reported when the download finished without an
                // error.
                int errorCode = job.LastException == null ? 0 : job.LastException.m();
                string errorText = job.LastException == null ? "" : job.LastException.q();
                drp.W(job.Owner, errorCode, errorText, job.Fingerprint, job.UserName, job.HostName);
            }
            // State 99 makes any later call skip both the loop and the cleanup, so the completion
            // reports run only once.
            job.RequestCounter = 99;
            PM(job);
        }
    }
}
