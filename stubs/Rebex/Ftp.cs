// Stand-in for the Rebex FTP client (Rebex.Net.Ftp and the types its callers use), called members only,
// handing on to FluentFTP's FtpClient. As that client logs in while it connects, Connect only takes the
// server and Login opens the connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using FluentFTP;
using FluentFTP.Exceptions;
using FluentFTP.Proxy.SyncProxy;
using Rebex.IO;

namespace Rebex.Net
{
    public enum SslMode
    {
        None,
        Implicit,
        Explicit,
    }

    public enum FtpTransferType
    {
        Binary,
    }

    [Flags]
    public enum FtpExtensions : long
    {
        None = 0,
        Utf8 = 1,
        MachineProcessingList = 2,
    }

    public class FtpResponse
    {
        internal FtpResponse(FtpReply reply)
        {
            Code = int.TryParse(reply.Code, out int code) ? code : 0;
            Raw = string.Join("\n", FtpSession.ReplyLines(reply));
        }

        public int Code { get; }
        public string Raw { get; }
    }

    public class FtpResponseReadEventArgs : EventArgs
    {
        internal FtpResponseReadEventArgs(string response)
        {
            Response = response;
        }

        /// <summary>One line of a server reply, as received.</summary>
        public string Response { get; }
    }

    public class FtpItem
    {
        internal FtpItem(FtpListItem item)
        {
            Name = item.Name;
            IsDirectory = item.Type == FtpObjectType.Directory;
            IsLink = item.Type == FtpObjectType.Link;
            Length = Math.Max(item.Size, 0);
            LastWriteTime = FtpSession.LocalTime(item.Modified);
            CreationTime = FtpSession.LocalTime(item.Created);
        }

        public string Name { get; }
        public bool IsDirectory { get; }
        public bool IsLink { get; }
        public long Length { get; }
        public DateTime? LastWriteTime { get; }
        public DateTime? CreationTime { get; }

        /// <summary>FTP listings carry no access time.</summary>
        public DateTime? LastAccessTime => null;
    }

    public class FtpItemCollection : List<FtpItem>
    {
    }

    public class FtpListItemReceivedEventArgs : EventArgs
    {
        internal FtpListItemReceivedEventArgs(FtpItem item, string rawLine)
        {
            Item = item;
            RawLine = rawLine;
        }

        public FtpItem Item { get; }
        public string RawLine { get; }
    }

    public class FtpTransferProgressChangedEventArgs : EventArgs
    {
        internal FtpTransferProgressChangedEventArgs(TransferAction action, double percentage, long bytesTransferred)
        {
            Action = action;
            CurrentFileProgressPercentage = percentage;
            CurrentFileBytesTransferred = bytesTransferred;
        }

        public TransferAction Action { get; }
        public double CurrentFileProgressPercentage { get; }
        public long CurrentFileBytesTransferred { get; }
    }

    public class FtpSettings
    {
        public bool UseLargeBuffers { get; set; }

        /// <summary>Lists with "LIST -a" so that names starting with a period are listed too.</summary>
        public bool ForceListHiddenFiles { get; set; }

        public CertificateRequestHandler SslClientCertificateRequestHandler { get; set; }
    }

    public class Ftp
    {
        private FtpClient client;
        private FtpReply lastReply;
        private readonly int id = LogHelper.NextId();

        public ILogWriter LogWriter { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 60000;

        public bool Passive { get; set; } = true;
        public FtpTransferType TransferType { get; set; }

        /// <summary>Whether data connections are encrypted too (for an FTPS session).</summary>
        public bool SecureTransfers { get; set; } = true;

        public FtpSettings Settings { get; set; } = new FtpSettings();
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public Proxy Proxy { get; set; }

        public event EventHandler<FtpListItemReceivedEventArgs> ListItemReceived;
        public event EventHandler<SslCertificateValidationEventArgs> ValidatingCertificate;
        public event EventHandler<FtpTransferProgressChangedEventArgs> TransferProgressChanged;
        public event EventHandler<FtpResponseReadEventArgs> ResponseRead;

        public bool IsConnected => client != null && client.IsConnected;

        /// <summary>Takes the server and its security; the connection is opened by Login, as the client logs in while it connects.
        /// Returns the greeting, which is only known then: an empty string.</summary>
        public string Connect(string serverName, int serverPort, SslMode security)
        {
            client?.Dispose();
            client = CreateClient(serverName, serverPort);
            client.Encoding = Encoding;
            FtpConfig config = client.Config;
            config.EncryptionMode = security == SslMode.Implicit ? FtpEncryptionMode.Implicit
                : security == SslMode.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            config.DataConnectionEncryption = SecureTransfers;
            config.DataConnectionType = Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            config.ConnectTimeout = config.ReadTimeout = config.DataConnectionConnectTimeout = config.DataConnectionReadTimeout = Timeout;
            config.UploadDataType = config.DownloadDataType = FtpDataType.Binary;
            config.TimeConversion = FtpDate.LocalTime;
            if (Settings.UseLargeBuffers)
                config.TransferChunkSize = 256 * 1024;
            if (Settings.SslClientCertificateRequestHandler?.Certificates != null)
                config.ClientCertificates.AddRange(Settings.SslClientCertificateRequestHandler.Certificates);
            client.ValidateCertificate += OnValidateCertificate;
            client.LegacyLogger = (level, message) => LogHelper.Write(LogWriter,
                level == FtpTraceLevel.Verbose ? LogLevel.Verbose : level == FtpTraceLevel.Error ? LogLevel.Error : LogLevel.Info, typeof(Ftp), id, "FTP", message);
            return string.Empty;
        }

        private FtpClient CreateClient(string host, int port)
        {
            if (Proxy == null || Proxy.ProxyType == ProxyType.None)
                return new FtpClient { Host = host, Port = port };
            var profile = new FtpProxyProfile { ProxyHost = Proxy.Host, ProxyPort = Proxy.Port, ProxyCredentials = Proxy.Credentials, FtpHost = host, FtpPort = port };
            switch (Proxy.ProxyType)
            {
                case ProxyType.Socks4: return new FtpClientSocks4Proxy(profile);
                case ProxyType.Socks4a: return new FtpClientSocks4aProxy(profile);
                case ProxyType.Socks5: return new FtpClientSocks5Proxy(profile);
                default: return new FtpClientHttp11Proxy(profile);
            }
        }

        private void OnValidateCertificate(FluentFTP.Client.BaseClient.BaseFtpClient control, FtpSslValidationEventArgs e)
        {
            if (ValidatingCertificate == null)
            {
                e.Accept = e.PolicyErrors == System.Net.Security.SslPolicyErrors.None;
                return;
            }
            var args = new SslCertificateValidationEventArgs(new X509Certificate2(e.Certificate));
            ValidatingCertificate(this, args);
            e.Accept = args.Accepted;
        }

        public void Login(string userName, string password)
        {
            Login(userName, password, null);
        }

        /// <summary>Connects and logs in (USER, PASS and, when asked for, ACCT).</summary>
        public void Login(string userName, string password, string account)
        {
            client.Credentials = new NetworkCredential(userName, password, account ?? string.Empty);
            client.Connect();
        }

        public void Disconnect()
        {
            client?.Disconnect();
        }

        public string GetCurrentDirectory()
        {
            return client.GetWorkingDirectory();
        }

        /// <summary>Asks the server with FEAT; every reply line is raised through ResponseRead.</summary>
        public FtpExtensions SupportedExtensions
        {
            get
            {
                FtpReply reply = Execute("FEAT");
                if (!reply.Success)
                    throw new FtpCommandException(reply);
                FtpExtensions extensions = FtpExtensions.None;
                foreach (string line in FtpSession.ReplyLines(reply))
                {
                    string feature = line.Trim().ToUpperInvariant();
                    if (feature == "UTF8")
                        extensions |= FtpExtensions.Utf8;
                    else if (feature.StartsWith("MLST") || feature.StartsWith("MLSD"))
                        extensions |= FtpExtensions.MachineProcessingList;
                }
                return extensions;
            }
        }

        public void SendCommand(string command)
        {
            lastReply = Execute(command);
        }

        public FtpResponse ReadResponse()
        {
            return new FtpResponse(lastReply);
        }

        private FtpReply Execute(string command)
        {
            FtpReply reply = client.Execute(command);
            foreach (string line in FtpSession.ReplyLines(reply))
                ResponseRead?.Invoke(this, new FtpResponseReadEventArgs(line));
            return reply;
        }

        /// <summary>Lists the folder of <paramref name="path"/> and raises ListItemReceived for each entry matching its file-name mask.</summary>
        public FtpItemCollection GetItems(string path, TraversalMode mode)
        {
            var (folder, mask) = PathMask.Split(path);
            FtpListOption options = FtpListOption.Auto;
            if (Settings.ForceListHiddenFiles)
                options |= FtpListOption.AllFiles;
            var items = new FtpItemCollection();
            foreach (FtpListItem listItem in client.GetListing(folder, options))
            {
                if (!mask.IsMatch(listItem.Name))
                    continue;
                var item = new FtpItem(listItem);
                items.Add(item);
                ListItemReceived?.Invoke(this, new FtpListItemReceivedEventArgs(item, listItem.Input));
            }
            return items;
        }

        public bool DirectoryExists(string path)
        {
            return client.DirectoryExists(path);
        }

        /// <summary>Creates one folder (MKD); fails if it exists or its parent doesn't.</summary>
        public void CreateDirectory(string path)
        {
            FtpSession.Check(client.Execute("MKD " + path));
        }

        /// <summary>Removes one empty folder (RMD).</summary>
        public void RemoveDirectory(string path)
        {
            FtpSession.Check(client.Execute("RMD " + path));
        }

        public void DeleteFile(string path)
        {
            client.DeleteFile(path);
        }

        public void Rename(string fromPath, string toPath)
        {
            client.Rename(fromPath, toPath);
        }

        public long GetFile(string remotePath, Stream outputStream)
        {
            long start = outputStream.CanSeek ? outputStream.Position : 0;
            if (!client.DownloadStream(outputStream, remotePath, 0, Progress(TransferAction.Downloading)))
                throw new FtpException($"Download of '{remotePath}' failed.");
            return outputStream.CanSeek ? outputStream.Position - start : 0;
        }

        public long PutFile(Stream sourceStream, string remotePath)
        {
            long start = sourceStream.CanSeek ? sourceStream.Position : 0;
            if (client.UploadStream(sourceStream, remotePath, FtpRemoteExists.Overwrite, false, Progress(TransferAction.Uploading)) == FtpStatus.Failed)
                throw new FtpException($"Upload to '{remotePath}' failed.");
            return sourceStream.CanSeek ? sourceStream.Position - start : 0;
        }

        private Action<FtpProgress> Progress(TransferAction action)
        {
            return p => TransferProgressChanged?.Invoke(this, new FtpTransferProgressChangedEventArgs(action, Math.Max(p.Progress, 0), p.TransferredBytes));
        }

        /// <summary>The modified time (MDTM), in local time.</summary>
        public DateTime GetFileDateTime(string remotePath)
        {
            return FtpSession.LocalTime(client.GetModifiedTime(remotePath)) ?? throw new FtpException($"No modified time for '{remotePath}'.");
        }

        /// <summary>Sets the modified time (MFMT).</summary>
        public void SetFileDateTime(string remotePath, DateTime newDateTime)
        {
            client.SetModifiedTime(remotePath, newDateTime.Kind == DateTimeKind.Utc ? newDateTime.ToLocalTime() : newDateTime);
        }
    }

    internal static class FtpSession
    {
        /// <summary>The lines of a reply as the server sent them, the final "code text" line last.</summary>
        internal static IEnumerable<string> ReplyLines(FtpReply reply)
        {
            if (!string.IsNullOrEmpty(reply.InfoMessages))
                foreach (string line in reply.InfoMessages.Split('\n'))
                    if (line.TrimEnd('\r').Length > 0)
                        yield return line.TrimEnd('\r');
            yield return reply.Code + " " + reply.Message;
        }

        internal static void Check(FtpReply reply)
        {
            if (!reply.Success)
                throw new FtpCommandException(reply);
        }

        /// <summary>Null for a missing time; the client gives local time, marked as such.</summary>
        internal static DateTime? LocalTime(DateTime time)
        {
            if (time == DateTime.MinValue)
                return null;
            return time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local) : time.ToLocalTime();
        }
    }
}
