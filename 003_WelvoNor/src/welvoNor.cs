/*
 * Runs a named-pipe command channel and manages the local license file. PipeServer starts a fixed
 * pool of threads that share static state (pipe name, callback, shutdown flag and event). Each
 * thread owns one instance of the pipe and waits for a client. It then reads one length-prefixed
 * string through StreamString, hands it to the callback, writes back any non-empty response, and
 * disconnects before waiting again. LicenseManager decrypts and caches the license data on first
 * use, creating a trial file when none exists; status, validation, activation and deactivation
 * each load it first. PipeCommand and LicenseStatus are serialized to indented JSON.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.IO;
using System.IO.Compression;

using NLog;
using NLog.Targets;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ZalneTec;
using ZalneTec.ErrorHandling;
using System.IO.Pipes;
using Bradeto.Common.LicenseManagement;

namespace WelvoNor
{
	public class PipeCommand
	{
		public string Command { get; set; }
		public bool Wait { get; set; }
		public bool FailIfOpenFiles { get; set; }
		public bool SharedAccess { get; set; }

		public string FileSpec { get; set; }
		public bool FlushFiles { get; set; } = true;
		public bool FlushFolders { get; set; } = true;

		public OfflineCommand Offline;

		public PipeCommand() { }

		/// <summary>
		/// Newtonsoft serializes public fields as well as properties, so the Offline field is
		/// included alongside the properties.
		/// </summary>
		public string GetJson()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}
	}

	public class PipeServer
	{
		/// <summary>
		/// Also passed as maxNumberOfServerInstances to every NamedPipeServerStream, so each of the
		/// four threads can hold its own instance of the same pipe name.
		/// </summary>
		static int numThreads = 4;
		/// <summary>
		/// Volatile so worker threads observe the flag set by Shutdown on another thread.
		/// </summary>
		static volatile bool shutdown = false;
		static Thread[] servers = new Thread[numThreads];
		/// <summary>
		/// Manual reset keeps the event signaled once set, so every thread blocked in
		/// WaitForConnectionEx wakes, not just one.
		/// </summary>
		static ManualResetEvent eventShutDown = new ManualResetEvent(false);

		/// <summary>
		/// Static and shared by all threads; Init assigns it before starting them because
		/// ServerThread reads it when creating its pipe.
		/// </summary>
		private static String PipeName { get; set; }

		/// <summary>
		/// Shut down pipe server threads
		/// </summary>
		/// <param name="Wait">Set to true to wait until all threads are finished.</param>
		public void Shutdown(bool Wait)
		{
			try
			{
				shutdown = true;
				eventShutDown.Set();

				// Polls each thread with 250 ms joins, nulling finished entries and counting them
				// down, and repeats passes until the count reaches zero.
				if (Wait)
				{
					int numServersLeft = numThreads;
					while (numServersLeft > 0)
					{
						for (int x = 0; x < numThreads; x++)
						{
							if (servers[x] != null)
							{
								Console.WriteLine("wait for thread {0} to finish", x);
								if (servers[x].Join(250))
								{
									Console.WriteLine("Server thread[{0}] finished.", servers[x].ManagedThreadId);
									servers[x] = null;
									numServersLeft--;
								}
							}
						}
					}
					Console.WriteLine("\nServer threads exhausted, exiting.");
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine("Caught Exception: in PipeServer:ShutDown() " + ex.ToString());
			}
		}

		/// <summary>
		/// The callback receives the request text and fills Response by reference; leaving it empty
		/// means nothing is written back to the client.
		/// </summary>
		public delegate void ProcessCommandCallBack(String Command, ref String Response);
		static ProcessCommandCallBack fcnCallBack = null;

		/// <summary>
		/// The callback and name are stored before the threads start, since each thread reads both
		/// statics.
		/// </summary>
		public void Init(string pipeName, ProcessCommandCallBack callback)
		{
			fcnCallBack = callback;
			PipeName = pipeName;

			for (int i = 0; i < numThreads; i++)
			{
				servers[i] = new Thread(ServerThread);
				servers[i].Start();
			}

		}

		/// <summary>
		/// Use asynchronous operations to avoid blocking when the server is shut down.
		/// </summary>
		/// <param name="stream">NamedPipeServerStream object</param>
		/// <param name="cancelEvent">
		/// ManualResetEvent object that is signaled to close the server.
		/// </param>
		/// <returns>Boolean</returns>
		public static bool WaitForConnectionEx(NamedPipeServerStream stream, ManualResetEvent cancelEvent)
		{
			bool connected = false;
			Exception exception = null;
			AutoResetEvent connectEvent = new AutoResetEvent(false);

			// The asynchronous wait lets the thread also watch cancelEvent. The completion
			// callback records success or the exception, then signals connectEvent.
			stream.BeginWaitForConnection(ar =>
			{
				try
				{
					stream.EndWaitForConnection(ar);
					connected = true;
				}
				catch (Exception ex)
				{
					exception = ex;
				}
				connectEvent.Set();
			}, null);
			// WaitAny returns the index of the signaled handle; if both are set, the lower index
			// (connect) wins. Closing the stream on cancel ends the pending connection wait.
			if (WaitHandle.WaitAny(new WaitHandle[] { connectEvent, cancelEvent }) == 1) // 0 for connect, 1 for close the server
			{
				stream.Close();
				connected = false;
			}

			return connected;
		}


		private static void ServerThread(object data)
		{
			try
			{
				// One server instance per thread, reused for successive clients by disconnecting
				// after each request.
				NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, numThreads);

				int threadId = Thread.CurrentThread.ManagedThreadId;

				while (false == shutdown)
				{
					bool connected = false;
					connected = WaitForConnectionEx(pipeServer, eventShutDown);

					// Rechecked because the wait may have returned only because shutdown was
					// signaled.
					if (shutdown)
					{
						break;
					}

					if (connected)
					{
						try
						{
							var ss = new StreamString(pipeServer);
							String Command = ss.ReadString();
							if (fcnCallBack != null)
							{
								String Response = "";
								fcnCallBack(Command, ref Response);

								if (Response.Length > 0)
								{
									ss.WriteString(Response);
								}
							}
						}
						// Catch the IOException that is raised if the pipe is broken or disconnected.
						catch (IOException e)
						{
							Console.WriteLine("ERROR: {0}", e.Message);
						}

						// Disconnect frees this instance to accept the next client; it is skipped
						// once shutdown is set because the loop is about to end.
						if (!shutdown)
						{
							pipeServer.Disconnect();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Caught exception in PipeServer.ServerThread: " + ex.ToString());
			}
		}
	}

	// Defines the data protocol for reading and writing strings on our stream 
	public class StreamString
	{
		private Stream ioStream;
		private UnicodeEncoding streamEncoding;

		public StreamString(Stream ioStream)
		{
			this.ioStream = ioStream;
			streamEncoding = new UnicodeEncoding();
		}

		/// <summary>
		/// Message format: two bytes of big-endian length, then that many bytes of UTF-16
		/// little-endian text. Example: header bytes 1 and 4 give 260 bytes, which is 130
		/// characters.
		/// </summary>
		public string ReadString()
		{
			int len = 0;
			int hi = this.ioStream.ReadByte();
			int lo = this.ioStream.ReadByte();
			// ReadByte returns -1 at end of stream. EndOfStreamException derives from IOException,
			// so ServerThread's IOException handler catches it.
			if (hi < 0 || lo < 0)
			{
				throw new EndOfStreamException();
			}
			len = hi * 256;
			len += lo;
			var inBuffer = new byte[len];
			this.ioStream.Read(inBuffer, 0, len);

			return this.streamEncoding.GetString(inBuffer);
		}

		public int WriteString(string outString)
		{
			byte[] outBuffer = this.streamEncoding.GetBytes(outString);
			int len = outBuffer.Length;
			// The header holds at most 65535, so longer encodings are cut to that many bytes. The
			// return value still counts the full buffer plus the two header bytes.
			if (len > UInt16.MaxValue)
			{
				len = UInt16.MaxValue;
			}
			// Example: a length of 300 is sent as bytes 1 (300 / 256) and 44 (300 & 255).
			this.ioStream.WriteByte((byte)(len / 256));
			this.ioStream.WriteByte((byte)(len & 255));
			this.ioStream.Write(outBuffer, 0, len);
			this.ioStream.Flush();

			return outBuffer.Length + 2;
		}
	}

    #region Evals

    public class LicenseManager : SrxErrorHandler
    {
        /// <summary>
        /// Cached parsed license; once non-null, LoadLicenseFile returns true without rereading the
        /// disk.
        /// </summary>
        private GarratroLicenseManagement _licenseInfo = null;
        private string _licenseFile;

        private const string LICENSE_FILENAME = "wdlic.json";

        public LicenseManager() : base(null)
        {
        }

        /// <summary>
        /// Load license file. Should be called before any calls and will not raise any errors
        /// if file does not exist or fails to load or parse
        /// </summary>
        /// <returns></returns>
        public bool LoadLicenseFile()
        {
            bool retVal = false;

            try
            {
                if (_licenseInfo != null)
                    retVal = true;
                else
                {
                    // Windows uses the machine-wide data folder, other platforms the per-user one.
                    // DoNotVerify returns the path even if the folder is absent, and
                    // CreateDirectory then makes it.
                    var specialFolder = Environment.SpecialFolder.CommonApplicationData;
                    if (!Utility.IsWindows())
                        specialFolder = Environment.SpecialFolder.ApplicationData;

                    _licenseFile = Path.Combine(Environment.GetFolderPath(specialFolder, Environment.SpecialFolderOption.DoNotVerify), Utility.GetApplicationName());
                    System.IO.Directory.CreateDirectory(_licenseFile);
                    _licenseFile = Path.Combine(_licenseFile, LICENSE_FILENAME);
                    if (File.Exists(_licenseFile))
                    {
                        // The stored file is encrypted JSON, decrypted before deserializing.
                        string json = File.ReadAllText(_licenseFile);
                        CryptoUtils crypto = new CryptoUtils();

                        json = crypto.DecryptJson(json);

                        _licenseInfo = JsonConvert.DeserializeObject<GarratroLicenseManagement>(json, Bradeto.Common.SrxConst.JSON_DESERIALIZER_SETTINGS);
                    }
                    else
                    {
                        // With no file, a fresh license holding one generated trial reg code is
                        // created and saved at once, so later loads read it back.
                        _licenseInfo = new GarratroLicenseManagement(5);

                        GarratroRegCodeInfo licenseInfo = new GarratroRegCodeInfo(GarratroRegCodeInfo.GenTrial(5, 26));
                        _licenseInfo.AddRegCode(licenseInfo.RegCode, false);

                        // Create a new license file
                        LogMsgWarn("Missing License Information file [" + _licenseFile + "], defaulting to trial license");

                        SaveLicenseFile();
                    }

                    // Runs for both loaded and newly created data, so reg codes are processed
                    // before any caller inspects validity.
                    _licenseInfo.SetProductId(5);
                    _licenseInfo.ProcessRegCodes();
                }

                retVal = true;
            }
            catch (Exception e)
            {
                // Any failure is recorded through SetErrors and the method returns false.
                SetErrors(e);
            }

            return retVal;
        }

        public bool SaveLicenseFile()
        {
            bool bRetVal = true;

            // Uses the base class lock so concurrent saves do not interleave writes to the file.
            lock (_lock)
            {
                try
                {

                    string fileNamei = _licenseFile;
                    LogMsgDebug("Saving License Information to " + fileNamei + "...");

                    string json = JsonConvert.SerializeObject(_licenseInfo, Bradeto.Common.SrxConst.JSON_SERIALIZER_SETTING);
                    CryptoUtils crypto = new CryptoUtils();
                    json = crypto.EncryptJson(json);

                    string jsonData = json;
                    // OpenOrCreate does not truncate. After flushing, SetLength cuts the file at
                    // the current position so bytes from a longer previous version are removed.
                    // The writer leaves the stream open.
                    using (FileStream fileStream = new FileStream(fileNamei, FileMode.OpenOrCreate))
                    {
                        using (TextWriter sw = new StreamWriter(fileStream, Encoding.UTF8, 1024, true))
                        {
                            sw.Write(jsonData);
                            sw.Flush();

                            fileStream.SetLength(fileStream.Position);
                        }
                    }

                    File.SetAttributes(fileNamei, FileAttributes.Hidden);
                }
                catch (Exception e)
                {
                    LogMsgTrap(e, "");
                }
            }

            // Errors are only logged inside the lock, so the caller always receives true.
            return bRetVal;
        }

        /// <summary>
        /// If loading fails, the default status is returned: no reg code, trial not valid, zero
        /// days remaining.
        /// </summary>
        public LicenseStatus GetLicenseStatus()
        {
            LicenseStatus status = new LicenseStatus();

            if (!LoadLicenseFile())
            {
                return status;
            }

            // Takes the first non-trial reg code for product 5; trial data comes separately from
            // GetTrialRegCode.
            var regCode = _licenseInfo.RegCodeList.Find(x => x.ProductId == 5 && !x.IsTrial());
            var trialRegCode = _licenseInfo.GetTrialRegCode(); // when we have multiple trial regcodes we may need to find different

            if (regCode != null)
                status.RegCodeInfo = regCode;

            if (trialRegCode != null)
            {
                status.TrialIsValid = trialRegCode.IsValid && !trialRegCode.LicenseIsExpired();
                status.TrialDaysRemaining = trialRegCode.TrialDaysRemaining;
            }

            return status;
        }

        public bool Validate()
        {
            bool bRetVal = false;
            // Reset first so callers see success unless a later step sets an error.
            SetLastError(GarratroErrorCodes.SR_SUCCESS);

            try
            {
                if (!LoadLicenseFile())
                    return false;

                if (!_licenseInfo.LicenseIsValid)
                {
                    SetLastError(7000);
                    return false;
                }
                else
                    bRetVal = true;

                // Example: last activation 25 days ago gives 25 ≥ 20, so ActivateAll reruns, its
                // validity result replaces the return value, and the file is saved.
                TimeSpan span = DateTime.Now - _licenseInfo.LastActivationTime;
                if (span.TotalDays >= 20) // it has been a while since last call, "Activate All" again
                {
                    _licenseInfo.ActivateAll(false);
                    bRetVal = _licenseInfo.LicenseIsValid;
                    this.SaveLicenseFile();
                }
            }
            catch (Exception e)
            {
                SetErrors(e);
            }

            return bRetVal;
        }

        /// <summary>
        /// Registers the reg code, processes the license key reg codes and saves the license file.
        /// </summary>
        /// <param name="regCode"></param>
        /// <returns></returns>
        public bool Activate(string regCode)
        {
            bool bRetVal = false;

            try
            {
                SetLastError(GarratroErrorCodes.SR_SUCCESS);

                if (!LoadLicenseFile())
                    return false;

                // The return value reflects only RegisterProduct; ProcessRegCodes runs either way.
                if (_licenseInfo.RegisterProduct(regCode))
                {
                    bRetVal = true;
                }

                _licenseInfo.ProcessRegCodes();

                return bRetVal;
            }
            catch (Bradeto.Common.GarratroException e)
            {
                SetErrors(e);

                return false;
            }
            catch (Exception e)
            {
                SetErrors(e);

                return false;
            }
            finally
            {
                // Runs on every exit path, including failures and the early return when loading
                // fails.
                this.SaveLicenseFile();
            }
        }

        public bool Deactivate(string regCode)
        {
            bool bRetVal = false;
            SetLastError(GarratroErrorCodes.SR_SUCCESS);

            try
            {
                if (!LoadLicenseFile())
                    return false;

                // Same pattern as Activate: the result comes from Deactivate, reg codes are
                // reprocessed, and the finally block always saves.
                if (_licenseInfo.Deactivate(regCode))
                    bRetVal = true;

                _licenseInfo.ProcessRegCodes();

                return bRetVal;
            }
            catch (Exception e)
            {
                SetErrors(e);

                return bRetVal;
            }
            finally
            {
                this.SaveLicenseFile();
            }
        }
    }

    /// <summary>
    /// Status payload built by GetLicenseStatus; RegCodeInfo stays null when no non-trial reg code
    /// exists.
    /// </summary>
    public class LicenseStatus
    {
        public bool TrialIsValid { get; set; }
        public int TrialDaysRemaining { get; set; }

        public GarratroRegCodeInfo RegCodeInfo { get; set; }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
    #endregion
}
