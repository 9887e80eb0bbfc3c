/*
 * Runs a command on the server and feeds its standard input. ExecuteAsync sends an "exec" request,
 * and SendStdInAsync then streams input in stages tracked by StdInState. The stages are 0 to
 * start, 1 to read StdInStream, 2 to read the file named by StdInFile, and 3 to send EOF. In
 * blocking mode one call loops through every stage. In non-blocking mode each FlushAsync or
 * SendStdInAsync call advances one step. Errors land in LastError and are reported through
 * Host.FireError. Finish reports the outcome and releases the channel.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SftpClient
{
	internal sealed class RemoteCommand : CommandBase
	{
		private StdInFileReader stdInReader = null;

		public RemoteCommand(string name)
			: base(name)
		{
		}

		public override void Reset()
		{
			base.Reset();
		}

		public override async Task ExecuteAsync(CommandRequest request)
		{
			await base.ExecuteAsync(request);
			// Afterwards StdInState is reset to 0, so the next SendStdInAsync starts a fresh input
			// sequence.
			await request.SendAsync(this, "exec", GetCommandText());
			SetBusy(false);
			StdInState = 0;
		}

		public override void ApplyState(FileClientBase source)
		{
			base.ApplyState(source);
		}

		public override async Task FlushAsync()
		{
			// Blocking mode does all its work inside SendStdInAsync, so only a non-blocking
			// transfer already under way is advanced here.
			if (NonBlocking && StdInState != 0)
			{
				await SendStdInAsync();
			}
		}

		public async Task<string> SendStdInAsync()
		{
			do
			{
				try
				{
					// An error kept from an earlier step is rethrown, so the catch below moves the
					// sequence to the EOF stage.
					if (StdInState != 0 && LastError != null)
					{
						throw LastError;
					}
					int state = StdInState;
					if (state == 0)
					{
						LastError = null;
						if (NonBlocking)
						{
							CommandId = Host.NewCommandId();
						}
						StdInState = 1;
					}
					else if (state == 1 || state == 2)
					{
						// An absent or exhausted stream moves to stage 2 in the same pass. For
						// example, with StdInStream null, the file is opened and its first chunk
						// is read at once.
						if (state == 1 && !await SendFromStdInStreamAsync())
						{
							OpenStdInFile();
							StdInState = state = 2;
						}
						if (state == 2 && !await SendFromStdInFileAsync())
						{
							StdInFile = "";
							StdInState = 3;
						}
					}
				}
				catch (Exception ex)
				{
					try
					{
						stdInReader.Close();
					}
					catch (Exception)
					{
					}
					stdInReader = null;
					// Other exceptions are wrapped so LastError always carries a code and a
					// message.
					LastError = ex as SftpException ?? new SftpException(ex);
					Host.FireError(CommandId, LastError.GetCode(), LastError.GetMessage());
					StdInState = 3;
				}
				// The wait happens only when the connection reports pending items. Resetting to 0
				// and breaking ends even a blocking loop.
				if (StdInState == 3)
				{
					await SendEofAsync();
					if (GetConnection() != null && ((ServerSession)GetConnection()).PendingCount() > 0)
					{
						await WaitForExitAsync();
					}
					StdInState = 0;
					break;
				}
			}
			while (!NonBlocking);
			// A blocking caller gets the error as an exception, while a non-blocking caller learns
			// of it only through FireError.
			if (!NonBlocking && LastError != null)
			{
				throw LastError;
			}
			return CommandId;
		}

		/// <summary>
		/// Sends one chunk of at most 16384 bytes. It returns false when there is no stream or a
		/// read yields 0 bytes.
		/// </summary>
		private async Task<bool> SendFromStdInStreamAsync()
		{
			if (StdInStream == null)
			{
				return false;
			}
			try
			{
				byte[] buffer = new byte[16384];
				int count = await StdInStream.ReadAsync(buffer, 0, buffer.Length);
				if (count > 0)
				{
					await SendBytesAsync(buffer, 0, count);
					return true;
				}
			}
			catch (IOException ex)
			{
				throw new SftpException(305, "Could not send std in to executing command: " + SftpException.Describe(ex));
			}
			return false;
		}

		private void OpenStdInFile()
		{
			// With no file path, stdInReader stays null, so the file stage ends on its first call.
			if (!FileHelper.IsNullOrEmpty(GetStdInFile()))
			{
				try
				{
					stdInReader = new StdInFileReader(GetStdInFile());
					Host.Log("[StdInFile] Start sending \"" + StdInFile + "\".");
					StdInBytesSent = 0L;
				}
				catch (Exception ex)
				{
					throw new SftpException(305, "An I/O exception has occurred: " + SftpException.Describe(ex));
				}
			}
		}

		/// <summary>
		/// A 40000-byte file is sent as 16384, 16384 and 7232 bytes, logging totals of 16384, 32768
		/// and 40000. The next read returns 0, which closes the reader and returns false.
		/// </summary>
		private async Task<bool> SendFromStdInFileAsync()
		{
			if (stdInReader == null)
			{
				return false;
			}
			try
			{
				byte[] buffer = new byte[16384];
				int count = await stdInReader.ReadAsync(buffer, 0, buffer.Length);
				if (count > 0)
				{
					await SendBytesAsync(buffer, 0, count);
					StdInBytesSent = StdInBytesSent + count;
					Host.Log("[StdInFile] " + StdInBytesSent.ToString() + " bytes sent for \"" + StdInFile + "\".");
					return true;
				}
				Host.Log("[StdInFile] Finish sending \"" + StdInFile + "\".");
			}
			catch (IOException ex)
			{
				throw new SftpException(305, "An I/O exception has occurred: " + SftpException.Describe(ex));
			}
			try
			{
				stdInReader.Close();
			}
			catch (Exception)
			{
			}
			stdInReader = null;
			return false;
		}

		public async Task WaitForExitAsync()
		{
			// Host events are pumped until the process exits, and a disconnect throws code 1001.
			// Close failures are reported, not thrown.
			while (!HasExited())
			{
				await ((ServerSession)Host).DoEventsAsync();
				if (HasExited())
				{
					break;
				}
				if (!Host.IsConnected())
				{
					throw new SftpException(1001, "Command execution failed: server disconnected before the process exited.");
				}
			}
			try
			{
				await CloseAsync();
			}
			catch (SftpException ex)
			{
				Host.FireError(CommandId, ex.GetCode(), ex.GetMessage());
			}
		}

		public override void Finish()
		{
			SetBusy(true);
			if (NonBlocking)
			{
				// With no error, code 0 and an empty message are reported along with the exit
				// status.
				int code = LastError != null ? LastError.GetCode() : 0;
				string message = LastError != null ? LastError.GetMessage() : "";
				Host.FireFinished(CommandId, code, message, this.GetExitStatus());
			}
			ChannelDictionary.Remove(ChannelId);
			Cleanup();
		}
	}
}
