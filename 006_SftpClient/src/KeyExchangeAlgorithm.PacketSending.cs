/*
 * Builds outgoing packets (channel requests, channel data, disconnects), turns them into framed,
 * padded, optionally compressed and encrypted records, and takes incoming packets off a queue.
 * EncryptAndSendAsync is the central path that every helper reaches through SendAsync or
 * QueuePacketAsync. It serializes senders with sendLock plus the shared isSending flag, and waits
 * for key exchange unless the packet is part of the handshake. It then picks one of three layouts
 * (AEAD, encrypt-then-MAC, MAC-then-encrypt), writes the bytes and advances sendSequence. Waiters
 * on SyncObject are pulsed after sends and after the gated section, which also watches
 * isReceiving.
 */
using System;
using System.Threading.Tasks;


namespace SftpClient
{
	internal abstract partial class KeyExchangeAlgorithm : ProtocolBase
	{
		private async Task<byte[]> ReadAllBytesAsync(string path)
		{
			return FileReader.ReadAll(path);
		}

		private async Task SendChannelRequestAsync(string name, int mode, byte[] payload)
		{
			PacketBuffer packet = CreatePacket((byte) mode);
			// An empty name writes no channel id, so the packet holds only the type byte and the
			// payload blob.
			if (!name.Equals(""))
			{
				FileEntry writer = GetChannel(name);
				packet.WriteInt(writer.GetRemoteId());
			}
			packet.WriteBlob(payload);
			await SendAsync(packet);
		}

		private async Task WriteBufferedAsync(string bufferName, byte[] data)
		{
			FileEntry buffer = GetChannel(bufferName);
			// New data is queued whenever the window is exhausted or older data is still pending,
			// so bytes never overtake earlier buffered ones.
			if (buffer.GetRemoteWindow() <= 0L || buffer.GetPendingData().Length != 0)
			{
				buffer.AppendPending(data, 0, data.Length);
				return;
			}
			// Only the returned count is sent now; any remainder is stored as pending.
			int offset = buffer.GetSendableLength(data.Length, maxPacketSize);
			await SendChannelDataAsync(buffer, data, 0, offset);
			if (offset < data.Length)
				buffer.StorePending(data, offset, data.Length - offset);
		}

		private async Task FlushPacketAsync(PacketBuffer packet)
		{
			await QueuePacketAsync(packet, false);
		}

		private async Task QueuePacketAsync(PacketBuffer packet, bool isEncrypted)
		{
			await EncryptAndSendAsync(packet, isEncrypted, false);
		}

		private async Task EncryptAndSendAsync(PacketBuffer packet, bool isHandshake, bool useReKey)
		{
			await sendLock.WaitAsync();
			// Waits out another sender, releasing the lock while polling so that sender can finish
			// and clear isSending.
			while (isSending)
			{
				sendLock.Release();
				while (isSending)
				{
					await DoEventsAsync();
				}
				await sendLock.WaitAsync();
			}
			if (!isHandshake)
			{
				// Non-handshake packets also wait until key exchange is complete and no rekey is
				// pending. With useReKey set this throws instead of blocking, and a lost
				// connection returns without sending.
				while (!IsKeyExchangeComplete() || rekeyPending || isSending)
				{
					sendLock.Release();
					while (!IsKeyExchangeComplete() || rekeyPending)
					{
						if (useReKey)
							throw new SftpException(1133, "would block, reason: key reExchange");
						await DoEventsAsync();
						if (!IsConnected())
						{
							OnConnectionLost();
							return;
						}
					}
					while (isSending)
					{
						await DoEventsAsync();
					}
					await sendLock.WaitAsync();
				}
			}
			// The flag is claimed while the lock is held; the error paths below reset it before
			// throwing.
			isSending = true;
			sendLock.Release();
			try
			{
				await CheckRekeyAsync(useReKey);
			}
			catch (SftpException cryptoError)
			{
				isSending = false;
				throw cryptoError;
			}
			TracePacket(packet, true);

			byte[] outBuffer = null;
			int length = packet.GetLength();
			int totalLength = 0, padLength = 0;
			try
			{
				// The compression header goes out once per stream. The payload after the 5 header
				// bytes is compressed into compressBuffer, which grows by 65536 bytes whenever
				// full. Length then becomes 5 plus the compressed size.
				if (compressor != null)
				{
					int written = 0;
					if (!compressionHeaderWritten)
					{
						Array.Copy(CompressionHeader, 0, compressBuffer, 0, CompressionHeader.Length);
						written += CompressionHeader.Length;
						compressionHeaderWritten = true;
					}
					byte[] tempBuffer = packet.GetBuffer();
					compressor.SetInput(tempBuffer, 5, length - 5);

					do
					{
						if (compressBuffer.Length == written)
						{
							byte[] grownBuffer = new byte[written + 65536];
							Array.Copy(compressBuffer, 0, grownBuffer, 0, written);
							compressBuffer = grownBuffer;
							grownBuffer = null;
						}
						compressor.Flush();
						written += await compressor.CompressAsync(compressBuffer, written, compressBuffer.Length - written);
					}
					while (!compressor.IsInputConsumed());
					written += compressor.ReadRemaining(compressBuffer, written, compressBuffer.Length - written);
					length = 5 + written;
				}
				if (UsesAead())
				{
					// Example: length 21, blockSize 16 gives RoundUp(25,16)=32, totalLength
					// 4+32+16=52, padLength 52-21-16=15, and a length field of 32.
					totalLength = 4 + FileHelper.RoundUp(Math.Max(length + 4, 16), blockSize) + 16;
					padLength = totalLength - length - 16;
					outBuffer = new byte[totalLength];

					FileHelper.WriteInt(totalLength - 4 - 16, outBuffer, 0, 4);
					outBuffer[4] = (byte) padLength;
					if (compressor != null)
						Array.Copy(compressBuffer, 0, outBuffer, 5, length - 5);
					else
						packet.CopyTo(5, length - 5, outBuffer, 5);

					// Random padding fills the space between the payload and the 16-byte tag.
					CryptoUtil.FillRandom(outBuffer, totalLength - padLength - 16, padLength);
					// Ciphertext + Tag
					((PacketCipher) encryptor).ProcessPacket(encryptIv, outBuffer, 0, outBuffer.Length, outBuffer, 0);
				}
				else
				{
					if (encryptThenMac)
					{
						// Here the length field is left out of the alignment. Example: length 21,
						// blockSize 16 gives RoundUp(21,16)=32, totalLength 36 and padLength 15.
						int macLength = FileHelper.RoundUp(Math.Max(length - 4 + 4, 12), blockSize);
						totalLength = macLength + 4;
					}
					else
						totalLength = FileHelper.RoundUp(Math.Max(length + 4, 16), blockSize);
					padLength = totalLength - length;
					// The trailing macSize bytes receive the MAC.
					outBuffer = new byte[totalLength + macSize];

					FileHelper.WriteInt(totalLength - 4, outBuffer, 0, 4);
					outBuffer[4] = (byte) padLength;
					if (compressor != null)
						Array.Copy(compressBuffer, 0, outBuffer, 5, length - 5);
					else
						packet.CopyTo(5, length - 5, outBuffer, 5);

					CryptoUtil.FillRandom(outBuffer, totalLength - padLength, padLength);
					// Encryption starts at offset 4, keeping the length field plain, and runs
					// before the MAC so the MAC covers ciphertext.
					if (encryptor != null && encryptThenMac)
						// Encrypted Length + Ciphertext
						TransformCtr(encryptor, encryptIv, outBuffer, 4, totalLength - 4, outBuffer, 4);

					if (mac != null)
					{
						mac.Initialize();

						// The MAC input is the sequence number bytes followed by all totalLength
						// framed bytes; the digest is copied right after the frame.
						byte[] keyBytes = FileHelper.ToBytes(sendSequence);
						mac.TransformBlock(keyBytes, 0, keyBytes.Length, keyBytes, 0);
						mac.TransformBlock(outBuffer, 0, totalLength, outBuffer, 0);
						mac.TransformFinalBlock(new byte[0], 0, 0);
						Array.Copy(CryptoUtil.GetHash(mac), 0, outBuffer, totalLength, macSize);

						keyBytes = null;
					}

					// In this order the whole frame, length included, is encrypted after the MAC
					// was taken over plaintext.
					if (encryptor != null && !encryptThenMac)
						TransformCtr(encryptor, encryptIv, outBuffer, 0, totalLength, outBuffer, 0);
				}

			}
			catch (Exception caught)
			{
				// An encryption failure closes the connection, clears isSending and wakes waiters
				// before wrapping the error.
				string errorMessage = "Error encrypting packet: " + SftpException.GetMessage(caught);
				try
				{
					await CloseAsync(false, false);
				}
				finally
				{
					isSending = false;
					ChannelDictionary.Pulse(((GlobalSettings) this).SyncObject);
				}
				throw new SftpException(caught, 1014, errorMessage);
			}

			SftpException rethrow = null;
			try
			{
				if (useReKey)
					await SendPacketAsync(outBuffer, totalLength + macSize);
				else
					await WriteRawAsync(outBuffer, 0, totalLength + macSize, 1);

			}
			catch (Exception sendException)
			{
				// Code 135 is held and rethrown only after the sequence number and isSending are
				// updated. Any other error closes the connection.
				if (sendException is SftpException && ((SftpException) sendException).GetCode() == 135)
					rethrow = (SftpException) sendException;
				else
				{
					try
					{
						await CloseAsync(false, false);
					}
					finally
					{
						isSending = false;
					}
					string sendMessage = "Error sending packet: " + SftpException.GetMessage(sendException);
					throw new SftpException(sendException, 1000, sendMessage);
				}
			}

			// One increment per packet written; the next MAC uses the new value. bytesSent grows
			// only while connectionState is 4.
			sendSequence = sendSequence + 1;
			isSending = false;
			if (connectionState == 4)
				bytesSent = bytesSent + totalLength;
			if (rethrow != null)
				throw rethrow;
			ChannelDictionary.Pulse(((GlobalSettings) this).SyncObject);
		}

		private async Task RunGatedAsync()
		{
			if (!IsConnected())
				return;
			// Only the outermost call waits for sending and receiving to go idle; a nested call
			// goes straight to processing.
			if (!gateActive)
			{
				gateActive = true;
				while (isSending || isReceiving)
				{
					await DoEventsAsync();
				}
			}
			await ProcessGatedAsync();
			gateActive = false;
			ChannelDictionary.Pulse(((GlobalSettings) this).SyncObject);
		}

		private async Task<PacketBuffer> ReceivePacketAsync()
		{
			// Polls until a packet is queued and throws if the connection drops meanwhile. It
			// returns the oldest entry, removed in the finally block.
			while (receivedPackets.Count == 0)
			{
				await DoEventsAsync();
				if (!IsConnected())
				{
					string message = "Encountered error while waiting for packet: remote end disconnected.";
					throw new SftpException(1001, message);
				}
			}
			try
			{
				return (PacketBuffer) receivedPackets[0];
			}
			finally
			{
				receivedPackets.RemoveAt(0);
			}
		}

		/// <summary>
		/// Disconnects the endpoint with the given Code and Description.
		/// </summary>
		public async Task DisconnectAsync(int code, string reason)
		{
			Debug("Disconnecting: [" + (code) + "] " + (reason));
			PacketBuffer packet = CreatePacket(1);
			packet.WriteInt(code);
			packet.WriteString(reason);
			// The packet carries the code, the reason and an empty third string.
			packet.WriteString("");
			await SendAsync(packet);
		}

		private async Task DisconnectAndCloseAsync(int code, string reason)
		{
			// The disconnect packet is sent before the connection is closed.
			await DisconnectAsync(code, reason);
			await CloseAsync(false, false);
		}

		private async Task SendChannelDataAsync(FileEntry channel, byte[] data, int offset, int length)
		{
			PacketBuffer packet = CreatePacket(94);
			packet.WriteInt(channel.GetRemoteId());
			packet.WriteBlob(data, offset, length);
			await SendAsync(packet);
			// The window shrinks by the bytes sent. A channel with a timeout gets its deadline
			// pushed to now plus timeout times timeoutScale.
			channel.ConsumeWindow(length);
			if (channel.GetTimeout() > 0)
				channel.SetDeadline(ArrayUtil.GetTickCount() + channel.GetTimeout() * timeoutScale);
		}
	}
}
