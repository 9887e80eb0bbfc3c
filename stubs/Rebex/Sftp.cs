// Stand-in for the Rebex SFTP client (Rebex.Net.Sftp and the types its callers use), called members only,
// handing on to SSH.NET's SftpClient. Connect takes the server; Login opens the SSH session, checks the
// host key through FingerprintCheck, and authenticates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebex.IO;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Rebex.Net
{
    public class SftpItem
    {
        internal SftpItem(ISftpFile file)
        {
            Name = file.Name;
            IsDirectory = file.IsDirectory;
            IsLink = file.IsSymbolicLink;
            Length = file.Length;
            LastWriteTime = file.LastWriteTime;
            LastAccessTime = file.LastAccessTime;
        }

        internal SftpItem(string name, SftpFileAttributes attributes)
        {
            Name = name;
            IsDirectory = attributes.IsDirectory;
            IsLink = attributes.IsSymbolicLink;
            Length = attributes.Size;
            LastWriteTime = attributes.LastWriteTime;
            LastAccessTime = attributes.LastAccessTime;
        }

        public string Name { get; }
        public bool IsDirectory { get; }
        public bool IsLink { get; }
        public long Length { get; }
        public DateTime? LastWriteTime { get; }
        public DateTime? LastAccessTime { get; }

        /// <summary>SFTP version 3 carries no creation time.</summary>
        public DateTime? CreationTime => null;
    }

    public class SftpItemCollection : List<SftpItem>
    {
    }

    public class SftpListItemReceivedEventArgs : EventArgs
    {
        internal SftpListItemReceivedEventArgs(SftpItem item, string rawLine)
        {
            Item = item;
            RawLine = rawLine;
        }

        public SftpItem Item { get; }
        public string RawLine { get; }
    }

    public class SftpTransferProgressChangedEventArgs : EventArgs
    {
        internal SftpTransferProgressChangedEventArgs(TransferAction action, double percentage, long bytesTransferred)
        {
            Action = action;
            CurrentFileProgressPercentage = percentage;
            CurrentFileBytesTransferred = bytesTransferred;
        }

        public TransferAction Action { get; }
        public double CurrentFileProgressPercentage { get; }
        public long CurrentFileBytesTransferred { get; }
    }

    public class SftpFileSystemInfo
    {
        internal SftpFileSystemInfo(long? totalSpace, long? freeSpaceForUser)
        {
            TotalSpace = totalSpace;
            FreeSpaceForUser = freeSpaceForUser;
        }

        public long? TotalSpace { get; }
        public long? FreeSpaceForUser { get; }
    }

    public class SftpSettings
    {
        public bool UseLargeBuffers { get; set; }
    }

    /// <summary>A private key file (PEM, OpenSSH or PuTTY format) for key login.</summary>
    public class SshPrivateKey
    {
        public SshPrivateKey(string path, string password)
        {
            KeyFile = string.IsNullOrEmpty(password) ? new PrivateKeyFile(path) : new PrivateKeyFile(path, password);
        }

        internal PrivateKeyFile KeyFile { get; }
    }

    public class SshPublicKey
    {
        internal SshPublicKey(string keyAlgorithm)
        {
            KeyAlgorithm = keyAlgorithm;
        }

        /// <summary>The host key's SSH algorithm name, e.g. "ssh-ed25519".</summary>
        public string KeyAlgorithm { get; }
    }

    public class SshFingerprint
    {
        private readonly string sha256;

        internal SshFingerprint(string sha256)
        {
            this.sha256 = sha256;
        }

        /// <summary>The SHA-256 fingerprint of the host key, in base64 as OpenSSH shows it.</summary>
        public override string ToString()
        {
            return sha256;
        }
    }

    public class SshFingerprintEventArgs : EventArgs
    {
        internal SshFingerprintEventArgs(SshPublicKey serverKey, SshFingerprint fingerprint)
        {
            ServerKey = serverKey;
            Fingerprint = fingerprint;
        }

        public SshPublicKey ServerKey { get; }
        public SshFingerprint Fingerprint { get; }

        /// <summary>The session goes on only if this is true when the handlers return.</summary>
        public bool Accept { get; set; }
    }

    public class SshAuthenticationRequestItem
    {
        internal SshAuthenticationRequestItem(AuthenticationPrompt prompt)
        {
            Prompt = prompt.Request;
            Prompted = prompt;
        }

        internal AuthenticationPrompt Prompted { get; }

        public string Prompt { get; }

        public string Response
        {
            get => Prompted.Response;
            set => Prompted.Response = value;
        }
    }

    /// <summary>A keyboard-interactive request from the server; each item is answered by setting its Response.</summary>
    public class SshAuthenticationRequestEventArgs : EventArgs
    {
        internal SshAuthenticationRequestEventArgs(AuthenticationPromptEventArgs e)
        {
            Name = string.Empty;
            Instructions = e.Instruction;
            foreach (AuthenticationPrompt prompt in e.Prompts)
                Items.Add(new SshAuthenticationRequestItem(prompt));
        }

        public string Name { get; }
        public string Instructions { get; }
        public List<SshAuthenticationRequestItem> Items { get; } = new List<SshAuthenticationRequestItem>();
    }

    public class Sftp
    {
        private SftpClient client;
        private string serverName;
        private int serverPort;
        private readonly int id = LogHelper.NextId();

        public ILogWriter LogWriter { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 60000;

        public SftpSettings Settings { get; set; } = new SftpSettings();
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public Proxy Proxy { get; set; }

        public event EventHandler<SftpListItemReceivedEventArgs> ListItemReceived;
        public event EventHandler<SshFingerprintEventArgs> FingerprintCheck;
        public event EventHandler<SftpTransferProgressChangedEventArgs> TransferProgressChanged;
        public event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest;

        public bool IsConnected => client != null && client.IsConnected;

        public void Connect(string serverName, int serverPort)
        {
            this.serverName = serverName;
            this.serverPort = serverPort;
        }

        /// <summary>Password login; a keyboard-interactive request is raised through AuthenticationRequest, or answered with the password.</summary>
        public void Login(string userName, string password)
        {
            var interactive = new KeyboardInteractiveAuthenticationMethod(userName);
            interactive.AuthenticationPrompt += (sender, e) =>
            {
                var args = new SshAuthenticationRequestEventArgs(e);
                if (AuthenticationRequest != null)
                    AuthenticationRequest(this, args);
                else
                    args.Items.ForEach(item => item.Response = password);
            };
            Open(userName, new PasswordAuthenticationMethod(userName, password), interactive);
        }

        public void Login(string userName, SshPrivateKey privateKey)
        {
            Open(userName, new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));
        }

        private void Open(string userName, params AuthenticationMethod[] methods)
        {
            client?.Dispose();
            ConnectionInfo info = Proxy == null || Proxy.ProxyType == ProxyType.None
                ? new ConnectionInfo(serverName, serverPort, userName, methods)
                : new ConnectionInfo(serverName, serverPort, userName,
                    Proxy.ProxyType == ProxyType.HttpConnect ? ProxyTypes.Http : Proxy.ProxyType == ProxyType.Socks5 ? ProxyTypes.Socks5 : ProxyTypes.Socks4,
                    Proxy.Host, Proxy.Port, Proxy.Credentials?.UserName, Proxy.Credentials?.Password, methods);
            info.Timeout = TimeSpan.FromMilliseconds(Timeout);
            info.Encoding = Encoding;
            client = new SftpClient(info);
            client.OperationTimeout = TimeSpan.FromMilliseconds(Timeout);
            if (Settings.UseLargeBuffers)
                client.BufferSize = 128 * 1024;
            client.HostKeyReceived += (sender, e) =>
            {
                var args = new SshFingerprintEventArgs(new SshPublicKey(e.HostKeyName), new SshFingerprint(e.FingerPrintSHA256)) { Accept = FingerprintCheck == null };
                FingerprintCheck?.Invoke(this, args);
                e.CanTrust = args.Accept;
            };
            Log($"Connecting to {serverName}:{serverPort} as {userName}");
            client.Connect();
            Log("Authenticated");
        }

        public void Disconnect()
        {
            client?.Disconnect();
        }

        private void Log(string message)
        {
            LogHelper.Write(LogWriter, LogLevel.Info, typeof(Sftp), id, "SFTP", message);
        }

        /// <summary>Lists the folder of <paramref name="path"/> and raises ListItemReceived for each entry matching its file-name mask.</summary>
        public SftpItemCollection GetItems(string path, TraversalMode mode)
        {
            var (folder, mask) = PathMask.Split(path);
            Log($"Listing '{folder}'");
            var items = new SftpItemCollection();
            foreach (ISftpFile file in client.ListDirectory(folder))
            {
                if (!mask.IsMatch(file.Name))
                    continue;
                var item = new SftpItem(file);
                items.Add(item);
                char type = file.IsDirectory ? 'd' : file.IsSymbolicLink ? 'l' : '-';
                ListItemReceived?.Invoke(this, new SftpListItemReceivedEventArgs(item, $"{type} {file.Length} {file.LastWriteTime:s} {file.Name}"));
            }
            return items;
        }

        /// <summary>The attributes of a path; a link reports what it points to.</summary>
        public SftpItem GetInfo(string path)
        {
            return new SftpItem(Path.GetFileName(path.TrimEnd('/')), client.GetAttributes(path));
        }

        public SftpFileSystemInfo GetFileSystemInfo(string path)
        {
            SftpFileSystemInformation status = client.GetStatus(path);
            return new SftpFileSystemInfo((long)(status.TotalBlocks * status.FileSystemBlockSize), (long)(status.AvailableBlocks * status.FileSystemBlockSize));
        }

        public void CreateDirectory(string path)
        {
            Log($"Creating folder '{path}'");
            client.CreateDirectory(path);
        }

        /// <summary>Removes one empty folder.</summary>
        public void RemoveDirectory(string path)
        {
            Log($"Removing folder '{path}'");
            client.DeleteDirectory(path);
        }

        public void DeleteFile(string path)
        {
            Log($"Deleting '{path}'");
            client.DeleteFile(path);
        }

        public void Rename(string fromPath, string toPath)
        {
            Log($"Renaming '{fromPath}' to '{toPath}'");
            client.RenameFile(fromPath, toPath);
        }

        public long GetFile(string remotePath, Stream outputStream)
        {
            Log($"Downloading '{remotePath}'");
            long length = client.GetAttributes(remotePath).Size;
            ulong done = 0;
            client.DownloadFile(remotePath, outputStream, bytes => Progress(TransferAction.Downloading, done = bytes, length));
            return (long)done;
        }

        public long PutFile(Stream sourceStream, string remotePath)
        {
            Log($"Uploading '{remotePath}'");
            long length = sourceStream.CanSeek ? sourceStream.Length - sourceStream.Position : -1;
            ulong done = 0;
            client.UploadFile(sourceStream, remotePath, true, bytes => Progress(TransferAction.Uploading, done = bytes, length));
            return (long)done;
        }

        private void Progress(TransferAction action, ulong bytes, long length)
        {
            double percentage = length > 0 ? Math.Min(100.0, bytes * 100.0 / length) : 0;
            TransferProgressChanged?.Invoke(this, new SftpTransferProgressChangedEventArgs(action, percentage, (long)bytes));
        }

        /// <summary>The modified time, in local time.</summary>
        public DateTime GetFileDateTime(string path)
        {
            return client.GetLastWriteTime(path);
        }

        public void SetFileDateTime(string path, DateTime newDateTime)
        {
            client.SetLastWriteTimeUtc(path, newDateTime.ToUniversalTime());
        }
    }
}
