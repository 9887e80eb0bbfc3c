/*
 * Sends and receives the SSH transport and channel traffic around a key exchange. Outgoing channel
 * data is cut into chunks, and each chunk goes out as a type 94 packet, with flag bits recorded on
 * the channel when a send would block. Incoming packets are read until one of the wanted types
 * arrives, and any other packet is passed to A. The handshake resets session state, then swaps
 * version lines, then writes and parses the type 20 algorithm negotiation packet in the standard
 * SSH field order.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
namespace SftpClient
{
    internal abstract partial class KeyExchangeAlgorithm : ProtocolBase
    {
        #region KeyExchangeAlgorithm Members
        #region Methods
        /// <summary>
        /// Repeats until all length bytes are sent, each round sending channel.f(remaining, ejm)
        /// bytes through TrySendChannelDataAsync. The count only grows after a chunk send returns,
        /// so an exception ends the loop before that chunk is counted.
        /// </summary>
        async Task WriteChannelDataAsync(FileEntry channel, byte[] data, int offset, int length)
        {
            int sent = 0;
            int chunk = 0;
            while (sent < length)
            {
                // Make sure the channel window size is > 0
                while (channel.Jc() == 0L)
                {
                    // Awaits e() and then checks again; if oY() is false or channel.Je() is true,
                    // waiting ends in error 1001 rather than looping forever.
                    await e();
                    if (!oY() || channel.Je())
                    {
                        string message = "Cannot send channel data: remote end disconnected before adjusting window.";
                        throw new SftpException(1001, message);
                    }
                }
                chunk = channel.f(length - sent, ejm);
                await TrySendChannelDataAsync(channel, data, offset + sent, chunk);
                sent += chunk;
            }
        }
        /// <summary>
        /// Passes the whole array, from offset 0, to A.
        /// </summary>
        async Task SendChannelExtendedData(FileEntry channel, byte[] data)
        {
            await A(channel, data, 0, data.Length);
        }
        /// <summary>
        /// Passes the whole array, from offset 0, to O.
        /// </summary>
        async Task SendChannelData(FileEntry channel, byte[] data)
        {
            await O(channel, data, 0, data.Length);
        }
        /// <summary>
        /// Counts progress in the channel through m/q and loops until q() reaches length. Each
        /// refusal ORs a bit into JP through Z before throwing 135: bit 1 when Jc() is zero, bit 2
        /// when Go() is false or the send fails with 1133, and bit 4 on 1130.
        /// </summary>
        async Task TrySendChannelDataAsync(FileEntry channel, byte[] data, int offset, int length)
        {
            // Resets the progress counter, so every call starts again from offset, not from where
            // an earlier failed call stopped.
            channel.m(0);
            // Make sure the channel is not blocked.
            if (!channel.Jh())
            {
                throw new SftpException(135, "The channel is blocked. Please try to send later.");
            }
            while (channel.q() < length)
            {
                // Make sure remote key re-exchange is finished.
                if (!Go())
                {
                    channel.Z(channel.JP() | 2);
                    throw new SftpException(135, "The channel key-reexchange is started. Please try to send later.");
                }
                // Make sure the channel window size is > 0
                if (channel.Jc() == 0L)
                {
                    channel.Z(channel.JP() | 1);
                    throw new SftpException(135, "The channel's remote window is 0. Please try to send later.");
                }
                // The source offset is offset + q(), so each chunk starts right after the bytes
                // already counted. For example, with length 100 and q() at 40, at most 60 bytes
                // remain.
                int chunk = channel.f(length - channel.q(), ejm);
                PacketBuffer packet = fW(94);
                packet.RT(channel.Z());
                packet.e(data, offset + channel.q(), chunk);
                try
                {
                    await i(packet, false, true);
                }
                catch (SftpException ex)
                {
                    // A 135 from i() still counts the chunk (g and m advance) before the original
                    // exception is rethrown.
                    if (ex.m() == 135)
                    {
                        channel.g(chunk);
                        channel.m(channel.q() + chunk);
                    }
                    else
                    {
                        // 1133 and 1130 become a 135 "would block" error; every other code
                        // rethrows unchanged.
                        if (ex.m() == 1133)
                        {
                            channel.Z(channel.JP() | 2);
                            throw new SftpException(135, "Operation would block");
                        }
                        if (ex.m() == 1130)
                        {
                            channel.Z(channel.JP() | 4);
                            throw new SftpException(135, "Operation would block.");
                        }
                    }
                    throw ex;
                }
                channel.g(chunk);
                channel.m(channel.q() + chunk);
            }
        }
        /// <summary>
        /// Writes raw bytes while holding the ene semaphore, so raw writes don't overlap. On error
        /// 135 it sets bit 4 on every channel in ejj and passes the bytes from mh() to length to
        /// emx.C, and then it rethrows. The finally block releases the semaphore whatever happens.
        /// </summary>
        async Task SendRawDataAsync(byte[] data, int length)
        {
            try
            {
                try
                {
                    await ene.WaitAsync();
                    await n(data, 0, length);
                }
                catch (SftpException ex)
                {
                    if (ex.m() == 135)
                    {
                        IEnumerator enumerator = ChannelDictionary.I(ejj);
                        while (enumerator.MoveNext())
                        {
                            FileEntry channel = (FileEntry)ChannelDictionary.d(ejj, enumerator.Current);
                            channel.Z(channel.JP() | 4);
                        }
                        emx.C(data, mh(), length - mh());
                    }
                    throw ex;
                }
            }
            finally
            {
                ene.Release();
            }
        }
        /// <summary>
        /// eku is the loop flag. Each packet's qj value is compared with the wanted types in order,
        /// and a match clears eku and ends the loop. For example, with wanted types {31, 33} and a
        /// packet whose qj is 33, the first compare keeps eku true and the second clears it. A null
        /// from Eb just reads again.
        /// </summary>
        async Task<PacketBuffer> ReadPayloadAsync(byte[] messageTypes)
        {
            eku = true;
            PacketBuffer packet = null;
            try
            {
                while (eku)
                {
                    packet = await Eb();
                    if (packet != null)
                    {
                        int num = 0;
                        while (num < messageTypes.Length && eku)
                        {
                            eku = (qj(packet) != messageTypes[num]);
                            num++;
                        }
                        // With an empty array no compare runs, so the first non-null packet is
                        // accepted.
                        if (messageTypes.Length == 0)
                        {
                            eku = false;
                        }
                        // Packets of any other type are handled by A, and the loop keeps reading.
                        if (eku)
                        {
                            await A(packet);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when reading throws, so eku is never left true, and
                // ChannelDictionary.p is always called with Y.
                eku = false;
                ChannelDictionary.p(((GlobalSettings)this).Y);
            }
            return packet;
        }
        async Task<PacketBuffer> ReadPayloadAsync(byte messageType)
        {
            return await ReadPayloadAsync(new byte[] { messageType });
        }
        async Task<PacketBuffer> WrapMessageAsync(PacketBuffer packet, byte messageType)
        {
            return await EncryptPacketAsync(packet, new byte[] { messageType });
        }
        /// <summary>
        /// Sends the packet through fS first, and only then waits, so the reply is read after the
        /// request has gone out.
        /// </summary>
        async Task<PacketBuffer> EncryptPacketAsync(PacketBuffer packet, byte[] messageTypes)
        {
            await fS(packet);
            return await ReadPayloadAsync(messageTypes);
        }
        /// <summary>
        /// Puts every negotiation field back to its starting value and clears ejj and eje. This
        /// runs before o(), ReceiveAsync and ProcessPendingAsync, so those steps start from these
        /// defaults.
        /// </summary>
        async Task ProcessAsync()
        {
            emo = false;
            emd = 0;
            eme = 0;
            eln = null;
            elp = null;
            elv = null;
            elw = null;
            ely = false;
            elx = false;
            elz = 0;
            ema = 0;
            emc = 0;
            emg = GlobalSettings.X;
            emj = GlobalSettings.X;
            emb = GlobalSettings.X;
            emf = null;
            emi = null;
            emh = false;
            emk = false;
            els = 0;
            elt = 0;
            N = 0;
            elu = 0;
            elo = 8;
            elq = 8;
            eka = null;
            ekb = null;
            ekc = null;
            eke = null;
            ekf = null;
            ekd = null;
            ekl = null;
            ekm = null;
            ekn = null;
            eko = "";
            ekp = "";
            ekq = null;
            ekr = null;
            eks = null;
            ejk = 0;
            ejj.Clear();
            eje.Clear();
            ena = "";
            QQ = false;
            o();
            await ReceiveAsync();
            await ProcessPendingAsync();
        }
        async Task ExchangeVersionsAsync()
        {
            I(ejg);
            qS(new StringBuilder().Append("Sending local version: \"").Append(ejg).Append("\".").ToString());
            await WH(ejg);
            string version = null;
            string received = "";
            while (true)
            {
                // Read one line at a time, until we receive the remote version.
                string retVal = await WJ(1024);
                version = retVal;
                // received collects every line read. Lines that don't start with "SSH-" are joined
                // by "\r\n", so "hello" followed by "SSH-2.0-x" gives "hello\r\nSSH-2.0-x".
                received = new StringBuilder().Append(received).Append(version).ToString();
                // According to RFC 4253, if the remote version does not start with "SSH-", it can choose to
                //  ignore this line and wait for the next.
                // This is here mainly to protect against a denial of service where a remote client connects
                //  and sends a very large amount of data, causing memory problems, so we give up after 64 KB.
                if (version.StartsWith("SSH-", StringComparison.Ordinal) || received.Length >= 65536)
                {
                    break;
                }
                else
                {
                    received = new StringBuilder().Append(received).Append("\r\n").ToString();
                }
            }
            // f checks the version line against emz. On failure, error 1002 is thrown only when
            // ejf is set; otherwise it goes to P, and the steps after that match the success path.
            if (f(version, emz))
            {
                qS(new StringBuilder().Append("Read remote version string: \"").Append(version).Append("\".").ToString());
                H(received);
                oI(false);
                WB(GlobalSettings.X);
            }
            else
            {
                string message = new StringBuilder().Append("Unrecognized remote SSH version string format: ").Append(version).ToString();
                SftpException error = new SftpException(1002, message);
                if (ejf)
                {
                    throw error;
                }
                P(error);
                qS(new StringBuilder().Append("Read remote version string: \"").Append(version).Append("\".").ToString());
                H(received);
                oI(false);
                WB(GlobalSettings.X);
            }
        }
        /// <summary>
        /// The cipher, MAC and ejy compression lists are each written twice, once for each
        /// direction, so both directions offer the same choices. After them come two empty language
        /// lists, false for the first-packet-follows flag, and Rv(X) for the last field.
        /// </summary>
        async Task SendAlgorithmListAsync()
        {
            qS("Preparing algorithm negotiation.");
            // ",ext-info-c" is added to the key exchange list only when O() and QD are both true.
            string keyExchange = new StringBuilder().Append(b()).Append((!O() || !QD) ? "" : ",ext-info-c").ToString();
            string hostKey = l();
            string cipher = n();
            string mac = S();
            PacketBuffer packet = fW(20);
            packet.RW(16);
            packet.RC(keyExchange);
            packet.RC(hostKey);
            packet.RC(cipher);
            packet.RC(cipher);
            packet.RC(mac);
            packet.RC(mac);
            packet.RC(FileHelper.Vq(ejy, ","));
            packet.RC(FileHelper.Vq(ejy, ","));
            packet.RC("");
            packet.RC("");
            packet.e(false);
            packet.Rv(GlobalSettings.X);
            // s gets the value packet.n(5) returns; ejn is then reset before the packet is sent.
            s(packet.n(5));
            ejn = 0;
            qS("Sending local enabled algorithm list.");
            // The same lists, split on commas, are passed to h with true, the value that marks the
            // local side (the read path passes false).
            h(true, FileHelper.n(keyExchange, ",", true), FileHelper.n(hostKey, ",", true), FileHelper.n(cipher, ",", true), FileHelper.n(mac, ",", true), ejy);
            await K(packet, true);
        }
        /// <summary>
        /// Calls k with packet.K() before reading, then skips the 16 bytes that come before the
        /// name-lists. It parses the eight lists in wire order, and for each category p picks a
        /// name from the local and remote lists, with the label used in its messages.
        /// </summary>
        async Task ReadAlgorithmListAsync(PacketBuffer packet)
        {
            qS("Reading remote enabled algorithm list.");
            k(packet.K());
            packet.RU(16);
            string[] keyExchange = FileHelper.VV(packet.od(), ",");
            string[] hostKey = FileHelper.VV(packet.od(), ",");
            string[] clientCipher = FileHelper.VV(packet.od(), ",");
            string[] serverCipher = FileHelper.VV(packet.od(), ",");
            string[] clientMac = FileHelper.VV(packet.od(), ",");
            string[] serverMac = FileHelper.VV(packet.od(), ",");
            string[] clientCompression = FileHelper.VV(packet.od(), ",");
            string[] serverCompression = FileHelper.VV(packet.od(), ",");
            h(false, keyExchange, hostKey, clientCipher, clientMac, clientCompression);
            // QQ is true when the peer's key exchange list includes "ext-info-c".
            QQ = FileHelper.Vy(keyExchange, "ext-info-c");
            ejh = p(EE(), keyExchange, "key exchange");
            eji = p(EX(), hostKey, "server host key");
            ekw = p(EV(), clientCipher, "client encryption");
            ele = p(EV(), serverCipher, "server encryption");
            // When ql is true for the chosen cipher, no MAC list is consulted, and the MAC is set
            // to "none".
            if (ql(ekw))
            {
                ekz = "none";
            }
            else
            {
                ekz = p(Er(), clientMac, "client MAC");
            }
            if (ql(ele))
            {
                elh = "none";
            }
            else
            {
                elh = p(Er(), serverMac, "server MAC");
            }
            eld = p(ejy, clientCompression, "client compression");
            elm = p(ejy, serverCompression, "server compression");
            // The two language lists are read only to move the position past them; their values
            // are dropped.
            packet.od();
            packet.od();
            ejp = false;
            bool firstPacketFollows = packet.l();
            // ejp becomes true only when the peer says a guessed packet follows and Vk returns
            // false for either its first key exchange or host key name against the chosen one.
            if (firstPacketFollows)
            {
                if (!FileHelper.Vk(ejh, keyExchange[0]) || !FileHelper.Vk(eji, hostKey[0]))
                {
                    ejp = true;
                }
            }
            qS("Algorithm negotiation complete.");
        }
        #endregion
        #endregion
    }
}
