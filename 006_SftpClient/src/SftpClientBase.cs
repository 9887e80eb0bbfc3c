/*
 * Runs the client side of an SSH session: it connects, performs the key exchange, checks the
 * server's host key, authenticates the user, and then opens channels, PTYs and services.
 * HandleMessageAsync starts the exchange. ProcessInitMessage moves the ejn state through the
 * server's replies, HandleKexReply decides whether the host key is trusted, and AuthenticateUser
 * picks among the methods the server offers until one succeeds. DoConnect starts a
 * self-rescheduling background cycle that can reconnect under the AutoReconnect, MaxRetryCount and
 * RetryInterval settings. Two semaphores serialise that cycle against G. Named settings arrive
 * through W(tu), and events go to whichever of the Wy and WK receivers the host object implements.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace SftpClient
{
/// <summary>
/// Members of GlobalSettings and ServerSession are reached by casting this, so an instance must
/// also be of those types at runtime, or those casts throw.
/// </summary>
internal class SftpClientBase : KeyExchangeAlgorithm
{
    /// <summary>
    /// These native imports are used only for the agent exchange. AuthenticateUser and AgentSign
    /// look up the agent window, and AgentSign passes requests and replies through a named
    /// page-file-backed mapping of 8192 bytes.
    /// </summary>
    [DllImport("Kernel32")]
    static extern IntPtr CreateFileMapping(IntPtr hFile, UInt32 lpAttributes, UInt32 flProtect, UInt32 dwMaximumSizeHigh, UInt32 dwMaximumSizeLow, string lpFileMappingObject);

    [DllImport("Kernel32")]
    static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumBytes);

    [DllImport("Kernel32")]
    static extern int UnmapViewOfFile(IntPtr lpBaseAddress);

    [DllImport("Kernel32")]
    static extern int CloseHandle(IntPtr hObject);

    [DllImport("user32")]
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    /// <summary>
    /// The gl structure goes by reference; before each call AgentSign fills its M, etl and o fields
    /// and frees o afterwards.
    /// </summary>
    [DllImport("user32")]
    static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, ref gl lParam);

    /// <summary>
    /// Stops the background processing cycle.
    /// </summary>
    private void CancelTask()
    {
        // Only sets the flag; a cycle already running is not interrupted, but
        // RunBackgroundCycleAsync skips its work and ShouldContinueTask stops rescheduling once it
        // sees the flag.
        m_calledCancelTask = true;
    }

    /// <summary>
    /// Starts the background processing cycle if it is needed and not already running.
    /// </summary>
    private void MaybeCreateTask()
    {
        // With AutoReconnect at 0 and base.C() not above zero, no cycle would have work, so none
        // is started.
        if ((AutoReconnect() == 0) && !(base.C() > 0))
        {
            // Nothing to do..
            return;
        }

        // The flag keeps one chain of cycles per object; it is cleared only when
        // RunBackgroundCycleAsync decides not to reschedule.
        if (m_taskRunning) return;
        m_taskRunning = true;

        // The task is not awaited; RunBackgroundCycleAsync catches its own exceptions and hands
        // them to q, so nothing is lost by dropping the reference.
        Task t = Task.Run(new Func<Task>(StartBackgroundCycleAsync));
    }

    /// <summary>
    /// One background cycle: reconnects when required and processes pending events.
    /// </summary>
    private async Task RunBackgroundCycleAsync()
    {
        try
        {
            // The semaphores are taken in this order and released in reverse. G takes
            // m_sshBeginTaskSemaphore too, so disposal waits for a running cycle, and no cycle
            // body can start while base.G runs.
            await m_sshBeginTaskSemaphore.WaitAsync();
            await m_task_semaphore.WaitAsync();

            // The work is skipped once CancelTask has run or ((GlobalSettings)this).r is set; the
            // finally block still releases both semaphores and lets ShouldContinueTask end the
            // chain.
            if (!m_calledCancelTask && !((GlobalSettings)this).r)
            {
                // A reconnect is tried only while oY() is false, no reconnect is already in
                // progress, reconnection is enabled and AutoReconnect is positive; Et runs in
                // every non-cancelled cycle either way.
                if (!oY() && !m_inReconnect && m_reconnectEnabled && AutoReconnect() > 0)
                {
                    await TryReconnectAsync();
                }
                await Et();
            }
        }
        catch (Exception ex)
        {
            // An exception from TryReconnectAsync or Et is passed to q instead of escaping, so the
            // finally block still decides whether the chain goes on.
            q(ex);
        }
        finally
        {
            m_task_semaphore.Release();
            m_sshBeginTaskSemaphore.Release();

            // The decision is made after both semaphores are released, so the next cycle and G can
            // acquire them. The next cycle goes through ScheduleNextCycleAsync, which waits before
            // running.
            if (ShouldContinueTask())
            {
                Task next = Task.Run(new Func<Task>(ScheduleNextCycleAsync));
            }
            else
            {
                // Clearing the flag lets a later MaybeCreateTask, for example from DoConnect,
                // start a fresh chain.
                m_taskRunning = false;
            }
        }
    }

    /// <summary>
    /// Decides whether to run another cycle. Cancellation and ((GlobalSettings)this).r end the
    /// chain first; after that, oY() being true keeps it going. Otherwise the retry limit decides:
    /// with AutoReconnect 2, MaxRetryCount 3 and m_retryCount 3, the test 3 &lt; 3 is false and the
    /// chain stops; with MaxRetryCount 0 it continues without limit.
    /// </summary>
    private bool ShouldContinueTask()
    {
        if (m_calledCancelTask) return false;
        if (((GlobalSettings)this).r) return false;
        if (oY()) return true;
        // For AutoReconnect values other than 2, the next test also requires AutoReconnect to be
        // non-zero, so a setting of 0 ends the chain whenever oY() is false.
        if (AutoReconnect() == 2) return MaxRetryCount() <= 0 || m_retryCount < MaxRetryCount();
        if (MaxRetryCount() <= 0 || m_retryCount < MaxRetryCount()) return AutoReconnect() != 0;
        return false;
    }

    /// <summary>
    /// When disposing, the cancel flag is set first so the cycle stops rescheduling. Waiting on
    /// m_sshBeginTaskSemaphore then blocks until any running cycle body has released it. The
    /// non-disposing path also waits but leaves the cycle flag alone.
    /// </summary>
    public override void G(bool disposing)
    {
        if (disposing)
        {
            m_calledCancelTask = true;
        }
        m_sshBeginTaskSemaphore.Wait();
        try
        {
            base.G(disposing);
        }
        finally
        {
            m_sshBeginTaskSemaphore.Release();
        }
    }

    private bool m_taskRunning = false;
    private bool m_calledCancelTask = false;
    /// <summary>
    /// Protected so derived classes can share it; a background cycle holds it for its whole body,
    /// including the reconnect and Et.
    /// </summary>
    protected SemaphoreSlim m_task_semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Shared by the background cycle and G, so disposal and a cycle body never overlap.
    /// </summary>
    private SemaphoreSlim m_sshBeginTaskSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Key the caller trusts. When both its Dl() and the received key's Dl() are non-null,
    /// HandleKexReply replaces the starting accept decision with their equality.
    /// </summary>
    private PublicKeyInfo m_serverHostKey = null;
    private bool m_acceptServerHostKey = false;
    /// <summary>
    /// Comma-separated fingerprints. HandleKexReply compares them with the received key's
    /// fingerprint in SourceFingerprintHashAlg first, then in the other two of SHA256, SHA1 and
    /// MD5.
    /// </summary>
    private string m_acceptServerHostKeyFingerPrint = "";
    /// <summary>
    /// CA key text in the form parsed by GetRawSigHostKey. Setting it through SetAcceptServerCAKey
    /// also reorders the algorithm list passed to ft.
    /// </summary>
    private string m_serverCAPubKey = "";
    /// <summary>
    /// Certificate text used for public key authentication when no local signer can be built.
    /// GetRawSigHostKey takes its first field as the algorithm and its second as the key blob.
    /// </summary>
    private string m_signedSSHCert = "";
    private string m_userName = "";
    private string m_password = "";
    /// <summary>
    /// Null until the first key exchange of a session stores the received key; ProcessAsync resets
    /// it, and later exchanges must present a key whose Dl() equals this one's.
    /// </summary>
    private PublicKeyInfo m_currentServerHostKey = null;
    /// <summary>
    /// Compared, lower-cased and trimmed through tR.e, with each keyboard-interactive prompt; a
    /// match pre-fills the answer with m_password before the event fires.
    /// </summary>
    private string m_passwordPrompt = "";
    /// <summary>
    /// AuthenticateUser checks two values: 6 selects custom authentication and 5 allows GSS-API;
    /// the default of 2 selects neither.
    /// </summary>
    private int m_authMode = 2;
    /// <summary>
    /// When true, the first authentication request names the method "none"; otherwise it sends an
    /// empty method name and a false flag.
    /// </summary>
    private bool m_useNone = true;
    /// <summary>
    /// When true, each attempted method is marked in AuthenticateUser's tried array, so the
    /// selection loop does not pick it again.
    /// </summary>
    private bool m_doNotRepeatAuthMethods = true;
    private string m_kerberosRealm = null;
    private bool m_kerberosDelegation = true;
    private bool m_allowRejectedSignature = false;
    private int m_gssapiMechanisms = 0;
    /// <summary>
    /// 0 turns the reconnect logic off. Any positive value lets the cycle reconnect, and 2 also
    /// enables reconnection in DoConnect even when the first connect fails.
    /// </summary>
    private int m_autoReconnect = 0;
    /// <summary>
    /// A value of 0 or less means no limit in ShouldContinueTask, TryReconnectAsync and
    /// ReconnectAsync, where the remaining count is reported as -1.
    /// </summary>
    private int m_maxRetryCount = 0;
    /// <summary>
    /// Seconds between reconnect attempts; TryReconnectAsync multiplies it by 1000. A value of 0
    /// also makes ScheduleNextCycleAsync wait 10 ms instead of 1000 ms while oY() is false.
    /// </summary>
    private int m_retryInterval = 5;
    private string m_sourceFingerprintHashAlg = "SHA256";
    /// <summary>
    /// Set only while FireSSHServerAuthentication runs, so the SSHFingerPrint settings in W return
    /// values only from inside that handler.
    /// </summary>
    private PublicKeyInfo m_fingerprintKey = null;
    /// <summary>
    /// Earliest ArrayUtil.i() value at which TryReconnectAsync will try again; it is set after
    /// every attempt that got past the entry checks.
    /// </summary>
    private long m_nextRetryTimeMs = 0L;
    private int m_retryCount = 0;
    /// <summary>
    /// Set after a successful connect in L, or by DoConnect with AutoReconnect 2. It is cleared by
    /// a cancel from OnReconnectAttempt, by error 301, by reaching the retry limit, and by
    /// L(false).
    /// </summary>
    private bool m_reconnectEnabled = false;
    /// <summary>
    /// Guards TryReconnectAsync against re-entry while a reconnect attempt is awaited.
    /// </summary>
    private bool m_inReconnect = false;
    /// <summary>
    /// 0 never looks for the agent window. 1 uses the agent when the window is found and moves on
    /// to other methods if it fails. 2 always uses the agent and rethrows its failure.
    /// </summary>
    private int m_pageantAuth = 0;
    private bool m_fallbackKeyboardAuth = false;
    private bool m_waitForChannelClose = true;
    private bool m_waitForServerDisconnect = false;
    /// <summary>
    /// True only while L(false) runs its disconnect sequence; the outer finally resets it even when
    /// a step throws.
    /// </summary>
    protected internal bool m_disconnecting = false;
    private bool m_tryAllAvailableAuth = false;
    private WK m_wizardback = null;
    private Wy m_callbax = null;

		/// <summary>
		/// The host object w may implement Wy, WK, both or neither; only the interfaces it
		/// implements get events, and the other receiver stays null.
		/// </summary>
		public SftpClientBase(object w, object full_interop)
			: base(w, null, full_interop)
		{
			if (w is Wy) m_callbax = w as Wy;
			if (w is WK) m_wizardback = w as WK;

            _init();
		}

        /// <summary>
        /// Restores connection, trust and authentication settings to their defaults. Fields not set
        /// here, such as m_sourceFingerprintHashAlg, m_pageantAuth, m_fallbackKeyboardAuth,
        /// m_tryAllAvailableAuth and the two wait flags, keep their values across r().
        /// </summary>
        private void _init()
        {
			m_serverHostKey = null;
			m_acceptServerHostKey = false;
			m_acceptServerHostKeyFingerPrint = "";
			m_serverCAPubKey = "";
			m_signedSSHCert = "";
			m_userName = "";
			m_password = "";
			m_currentServerHostKey = null;
			m_passwordPrompt = "";
			m_authMode = 2;
			m_useNone = true;
			m_doNotRepeatAuthMethods = true;
			m_kerberosRealm = null;
			m_kerberosDelegation = true;
			m_allowRejectedSignature = false;
			m_gssapiMechanisms = 0;
			m_autoReconnect = 0;
			m_maxRetryCount = 0;
			m_retryInterval = 5;
			m_nextRetryTimeMs = 0L;
			m_retryCount = 0;
			m_reconnectEnabled = false;
			m_inReconnect = false;
			// Sets the client version through fC; the ClientSSHVersion setting later reads it back
			// through EP.
			fC("SSH-2.0-IPWorks SSH Client 2022");
			// ekh is the preferred group size that SendGex places between its fixed bounds of 1024
			// and 8192; PreferredDHGroupBits changes it through KexAlgorithms.Nc.
			ekh = 2048;
        }

        /// <summary>Sets the object that receives the component's events.</summary>
        public override void r(object CB)
        {
            // Each receiver is replaced only if CB implements that interface; passing an object
            // that implements only Wy leaves an existing m_wizardback in place.
            if (CB is Wy) m_callbax = CB as Wy;
            if (CB is WK) m_wizardback = CB as WK;

            base.r(CB);
        }

        /// <summary>Clears the event receivers.</summary>
        public override void P()
        {
            m_callbax = null;
            m_wizardback = null;

            base.P();
        }

		public bool AuthenticationCompleted()
		{
			// emo is set true at the end of AuthenticateUser and reset to false in W(int, string).
			return emo;
		}
		public int AutoReconnect()
		{
			return m_autoReconnect;
		}
		public int MaxRetryCount()
		{
			return m_maxRetryCount;
		}
		public int RetryInterval()
		{
			return m_retryInterval;
		}
		public PublicKeyInfo ServerHostKey()
		{
			return m_serverHostKey;
		}
		public bool AcceptServerHostKey()
		{
			return m_acceptServerHostKey;
		}
		public string UserName()
		{
			return m_userName;
		}
		public string Password()
		{
			return m_password;
		}
		public int AuthMode()
		{
			return m_authMode;
		}
		public int GssapiMechanisms()
		{
			return m_gssapiMechanisms;
		}
		public string AcceptServerCAKey()
		{
			return m_serverCAPubKey;
		}
		public void SetAutoReconnect(int iVal)
		{
			m_autoReconnect = iVal;
		}
		public void SetServerHostKey(PublicKeyInfo pKey)
		{
			m_serverHostKey = pKey;
		}
		public void SetAcceptServerHostKey(bool bAccept)
		{
			m_acceptServerHostKey = bAccept;
		}
		public void SetUserName(string pVal)
		{
			m_userName = pVal;
		}
		public void SetPassword(string pVal)
		{
			m_password = pVal;
		}
		public void SetAuthMode(int iVal)
		{
			m_authMode = iVal;
		}
		public void SetGssapiMechanisms(int iValue)
		{
			m_gssapiMechanisms = iValue;
		}
		public void SetAcceptServerCAKey(string pVal)
		{
			m_serverCAPubKey = pVal;
			// Rebuilds the algorithm list from EX(). Unless FileHelper.ES(pVal) holds, the RSA
			// certificate algorithm is put first. Every EX() entry for which FileHelper.Vk against
			// that name is false follows in its original order, and ft receives the result.
			string[] alg = EX();
			PromptList algs = new PromptList();
			   if(!FileHelper.ES(pVal)) algs.Add("ssh-rsa-cert-v01@openssh.com");
			for (int i1 = 0; i1 < alg.Length; i1++) { string al = alg[i1]; { if(!FileHelper.Vk(al, "ssh-rsa-cert-v01@openssh.com")) algs.Add(alg[i1]); } }
			alg = new string[algs.Count]; for (int i1 = 0; i1 < algs.Count; i1++) alg[i1] = (string)algs[i1];
			ft(alg);
		}
		public void SetSourceFingerprintHashAlg(string pVal)
		{
			m_sourceFingerprintHashAlg = pVal;
		}
		public string SourceFingerprintHashAlg()
		{
			return m_sourceFingerprintHashAlg;
		}

        /// <summary>
        /// _init runs only after base.r() completes, so the reset settings are not overwritten by
        /// the base reset.
        /// </summary>
        public override async Task r()
        {
            await base.r();
            _init();
        }

		protected internal virtual void OnReconnected()
		{
		}

		protected internal virtual void OnReconnectFailed(int errorCode, string description, int attempt, int remainingAttempts)
		{
		}

		protected internal virtual async Task ReconnectAsync()
		{
			// Returns at once when oY() is already true, so no attempt event is raised.
			if (oY()) return;
			bool[] cancel = new bool[1];
			// Example: MaxRetryCount 5 and m_retryCount 1 give 5 - 1 - 1 = 3 attempts left after
			// this one; a limit of 0 or less reports -1.
			int remainingAttempts = MaxRetryCount() <= 0 ? -1 : MaxRetryCount() - m_retryCount - 1;
			OnReconnectAttempt(m(), h(), m_retryCount + 1, remainingAttempts, MaxRetryCount(), RetryInterval(), 0, 0, cancel);
			// A handler that sets cancel[0] turns reconnection off entirely, not just this
			// attempt, because m_reconnectEnabled stays false until the next connect.
			if (cancel[0])
			{
				m_reconnectEnabled = false;
				return;
			}
			try
			{
				// After L(true) the count is reset only if oY() reports true.
				await L(true);
				if (oY())
				{
					m_retryCount = 0;
					OnReconnected();
				}
			}
			catch (Exception ex)
			{
				// The error event and OnReconnectFailed are raised only if oY() is false. The
				// exception is rethrown either way, so TryReconnectAsync counts the attempt as
				// failed.
				if (!oY())
				{
					c(SftpException.C(ex), SftpException.V(ex));
					OnReconnectFailed(SftpException.C(ex), SftpException.V(ex), m_retryCount + 1, remainingAttempts);
				}
				throw new SftpException(ex);
			}
		}

		protected internal virtual async Task TryReconnectAsync()
		{
			// Three checks, in order, let an attempt go ahead: none is in progress, the retry
			// limit is not reached, and ArrayUtil.i() has passed m_nextRetryTimeMs. An early
			// return skips the finally block, so the retry time is not moved.
			if (m_inReconnect) return;
			if (!(MaxRetryCount() <= 0 || m_retryCount < MaxRetryCount())) return;
			if (ArrayUtil.i() < m_nextRetryTimeMs) return;
			try
			{
				m_inReconnect = true;
				await ReconnectAsync();
				m_retryCount = 0;
			}
			catch (Exception ex)
			{
				// Every failure counts. An SftpException whose m() is 301 disables reconnection
				// and clears the count instead of waiting for the limit.
				m_retryCount = m_retryCount + 1;
				if (ex is SftpException && ((SftpException)ex).m() == 301)
				{
					m_reconnectEnabled = false;
					m_retryCount = 0;
				}
			}
			finally
			{
				// Example: MaxRetryCount 3 and three failures make m_retryCount 3. Because 3 < 3
				// is false, reconnection is switched off, and error 1037 is raised unless oY() is
				// true.
				if (m_reconnectEnabled && MaxRetryCount() > 0 && !(m_retryCount < MaxRetryCount()))
				{
					m_reconnectEnabled = false;
					if (!oY())
					{
						c(1037, "Reconnection attempts stopped. MaxRetryCount reached.");
					}
				}
				// Example: RetryInterval 5 sets the next allowed attempt 5000 ms after now,
				// whether or not this attempt succeeded.
				m_nextRetryTimeMs = ArrayUtil.i() + m_retryInterval * 1000;
				m_inReconnect = false;
			}
		}

		/// <summary>
		/// Reads or writes one named setting. NU picks the first branch whose name matches, and
		/// args.d() being true means a read that returns the value as a string. Writes return an
		/// empty string; the new value comes from args.y(), args.x(), args.u() or args.C() to match
		/// the field's type. Names not handled here go to base.W.
		/// </summary>
		protected internal override async Task<string> W(tu args)
		{
			if (args.NU("UseNone"))
			{
				if (args.d()) return m_useNone.ToString();
				m_useNone = args.y();
				return "";
			}
			// Two names share one setting.
			if (args.NU("AcceptAnyServerCert") || args.NU("SSHAcceptAnyServerHostKey"))
			{
				if (args.d()) return AcceptServerHostKey().ToString();
				SetAcceptServerHostKey(args.y());
				return "";
			}
			if (args.NU("SSHAcceptServerHostKeyFingerPrint"))
			{
				if (args.d()) return m_acceptServerHostKeyFingerPrint;
				m_acceptServerHostKeyFingerPrint = args.x();
				return "";
			}
			if (args.NU("SSHAcceptServerCAKey"))
			{
				if (args.d()) return AcceptServerCAKey();
				SetAcceptServerCAKey(args.x());
				return "";
			}
			if (args.NU("DoNotRepeatAuthMethods"))
			{
				if (args.d()) return m_doNotRepeatAuthMethods.ToString();
				m_doNotRepeatAuthMethods = args.y();
				return "";
			}
			if (args.NU("ClientSSHVersion") || args.NU("ClientSSHVersionString"))
			{
				if (args.d()) return EP();
				fC(args.x());
				return "";
			}
			// Read-only: a write with this name does not match here and goes on to base.W.
			if ((args.NU("ServerSSHVersion") || args.NU("ServerSSHVersionString")) && args.d())
			{
				return k();
			}
			if (args.NU("KerberosRealm"))
			{
				if (args.d()) return m_kerberosRealm;
				m_kerberosRealm = args.C();
				return "";
			}
			if (args.NU("KerberosDelegation"))
			{
				if (args.d()) return m_kerberosDelegation.ToString();
				m_kerberosDelegation = args.y();
				return "";
			}
			if (args.NU("GSSAPIMechanisms"))
			{
				if (args.d()) return GssapiMechanisms().ToString();
				SetGssapiMechanisms(args.u());
				return "";
			}
			if (args.NU("KerberosCacheCredentials"))
			{
				if (args.d()) return GssapiContext.K().ToString();
				GssapiContext.e(args.y());
				return "";
			}
			if (args.NU("KerberosCacheExpiration"))
			{
				if (args.d()) return GssapiContext.d().ToString();
				GssapiContext.K(args.u());
				return "";
			}
			// Performs the release for a read or a write alike and returns an empty string.
			if (args.NU("KerberosReleaseCachedCredentials"))
			{
				GssapiContext.g();
				return "";
			}
			if (args.NU("PreferredDHGroupBits"))
			{
				if (args.d()) return ekh.ToString();
				// The value passes through KexAlgorithms.Nc before it becomes the preferred group
				// size for SendGex.
				ekh = KexAlgorithms.Nc(args.u());
				return "";
			}
			if (args.NU("AllowRejectedSignature"))
			{
				if (args.d()) return m_allowRejectedSignature.ToString();
				m_allowRejectedSignature = args.y();
				return "";
			}
			// Write-only. The value is split on commas into channel, width, height and pixel flag,
			// for example "0,80,24,false"; any other number of parts is ignored without error.
			if (args.NU("UpdateTerminalSize") && !args.d())
			{
				string[] size = FileHelper.VV(args.x(), ",");
				if (size.Length == 4)
				{
					// The fourth part counts as pixels only when ((GlobalSettings)this).p compares
					// it with "true" and returns 0.
					await SendChannelRequestPtyWinChange(qt(size[0]), (int)FileHelper.EX(size[1]), (int)FileHelper.EX(size[2]), ((GlobalSettings)this).p(size[3], "true") == 0);
				}
				return "";
			}
			if (args.NU("SignedSSHCert"))
			{
				if (args.d()) return m_signedSSHCert ?? "";
				m_signedSSHCert = args.x();
				return "";
			}
			if (args.NU("SSHPubKeyAuthSigAlgorithms"))
			{
				if (args.d()) return y();
				i(args.x());
				return "";
			}
			if (args.NU("PasswordPrompt"))
			{
				if (args.d()) return m_passwordPrompt;
				m_passwordPrompt = args.x();
				return "";
			}
			if (args.NU("AutoReconnect"))
			{
				if (args.d()) return m_autoReconnect.ToString();
				m_autoReconnect = args.u();
				return "";
			}
			if (args.NU("MaxRetryCount"))
			{
				if (args.d()) return m_maxRetryCount.ToString();
				m_maxRetryCount = args.u();
				return "";
			}
			if (args.NU("RetryInterval"))
			{
				if (args.d()) return m_retryInterval.ToString();
				m_retryInterval = args.u();
				return "";
			}
			if (args.NU("SSHFingerprintHashAlgorithm"))
			{
				if (args.d()) return SourceFingerprintHashAlg();
				SetSourceFingerprintHashAlg(args.x());
				return "";
			}
			if (args.NU("EnablePageantAuth"))
			{
				if (args.d()) return m_pageantAuth.ToString();
				m_pageantAuth = args.u();
				return "";
			}
			if (args.NU("FallbackKeyboardAuth"))
			{
				if (args.d()) return m_fallbackKeyboardAuth.ToString();
				m_fallbackKeyboardAuth = args.y();
				return "";
			}
			if (args.NU("WaitForServerDisconnect"))
			{
				if (args.d()) return m_waitForServerDisconnect.ToString();
				m_waitForServerDisconnect = args.y();
				return "";
			}
			if (args.NU("WaitForChannelClose"))
			{
				if (args.d()) return m_waitForChannelClose.ToString();
				m_waitForChannelClose = args.y();
				return "";
			}
			if (args.NU("TryAllAvailableAuthMethods"))
			{
				if (args.d()) return m_tryAllAvailableAuth.ToString();
				m_tryAllAvailableAuth = args.y();
				return "";
			}
			// The three fingerprint reads return a value only while m_fingerprintKey is set, which
			// is during FireSSHServerAuthentication; at other times they return an empty string.
			if (args.NU("SSHFingerPrintMD5") && args.d())
			{
				if (m_fingerprintKey != null) return m_fingerprintKey.Z("MD5");
				return "";
			}
			if (args.NU("SSHFingerPrintSHA1") && args.d())
			{
				if (m_fingerprintKey != null) return m_fingerprintKey.Z("SHA1");
				return "";
			}
			if (args.NU("SSHFingerPrintSHA256") && args.d())
			{
				if (m_fingerprintKey != null) return m_fingerprintKey.Z("SHA256");
				return "";
			}
			if (args.NU("SendExtInfoC"))
			{
				if (args.d()) return QD.ToString();
				QD = args.y();
				return "";
			}
			return await base.W(args);
		}

		/** Connects to the SSH host and starts the background processing cycle. */
		public virtual async Task DoConnect(string strHost, int iPort)
		{
			try
			{
				j(strHost);
				C(iPort);
				await L(true);
			}
			finally
			{
				// The finally block runs whether L(true) succeeded or threw. With AutoReconnect 2,
				// a failed first connect still enables reconnection and starts the cycle, which
				// then retries; the exception still propagates to the caller.
				if (AutoReconnect() == 2)
				{
					m_reconnectEnabled = true;
				}
				((ServerSession)this).f();
				// Clearing the cancel flag undoes the CancelTask from an earlier L(false), so the
				// new cycle is not stopped at once.
				m_calledCancelTask = false;
				MaybeCreateTask();
			}
		}

		public override async Task L(bool connecting)
		{
			if (connecting)
			{
				// Connecting while oY() is true is refused with 104 instead of being turned into a
				// reconnect.
				if (oY())
				{
					throw new SftpException(104, "Already connected. If you want to reconnect, close the current connection first.");
				}
				try
				{
					await ProcessAsync();
					m_reconnectEnabled = true;
				}
				catch (Exception ex)
				{
					// base.L(false) is awaited before the error is examined, so a failed handshake
					// does not leave a half-open transport.
					await base.L(false);
					if (ex is SftpException)
					{
						// Error 1200 makes L call itself again with the same argument, and does so
						// each time 1200 recurs; any other SftpException is rewrapped, and other
						// exceptions become 1036.
						if (connecting && ((SftpException)ex).m() == 1200)
						{
							await L(true);
							return;
						}
						throw new SftpException(ex);
					}
					throw new SftpException(ex, 1036, "SSH connection failed: " + SftpException.V(ex));
				}
				return;
			}

			// Disconnecting when oY() is false does nothing. Otherwise the cycle is cancelled and
			// reconnection disabled before any channel is touched, so the cycle does not reconnect
			// during shutdown.
			if (!oY()) return;
			CancelTask();
			m_reconnectEnabled = false;
			m_disconnecting = true;
			try
			{
				Hashtable channels = Em();
				IEnumerator keys = ChannelDictionary.I(channels);
				while (keys.MoveNext())
				{
					string key = (string)keys.Current;
					// Each channel's Jk is awaited on its own, and its errors are discarded, so
					// one failing channel does not stop the others or the logoff.
					try
					{
						await ((FileEntry)ChannelDictionary.d(channels, key)).Jk();
					}
					catch (Exception)
					{
					}
				}
				await V(11, "logoff");
				// ServerSession.x and ServerSession.f bracket the waits only when ServerSession.a
				// is true and at least one wait flag is set.
				bool keepProcessing = ((ServerSession)this).a && (m_waitForChannelClose || m_waitForServerDisconnect);
				try
				{
					if (keepProcessing) ((ServerSession)this).x();
					if (m_waitForChannelClose)
					{
						// The loop ends as soon as oY() turns false or ChannelDictionary.s reports
						// no channels left.
						while (oY() && ChannelDictionary.s(channels) > 0)
						{
							await ((ServerSession)this).e();
						}
					}
				}
				finally
				{
					channels.Clear();
					// With m_waitForServerDisconnect, this waits until oY() turns false and does
					// not call base.L(false); otherwise base.L(false) ends the session directly.
					if (m_waitForServerDisconnect)
					{
						while (oY())
						{
							await ((ServerSession)this).e();
						}
					}
					else
					{
						await base.L(false);
					}
					if (keepProcessing) ((ServerSession)this).f();
				}
			}
			finally
			{
				m_disconnecting = false;
			}
		}

		protected internal override async Task ProcessAsync()
		{
			o();
			// Clearing the stored key makes the coming exchange count as the first one, so
			// HandleKexReply runs the full trust decision instead of comparing with a key from an
			// earlier session.
			m_currentServerHostKey = null;
			WB(GlobalSettings.F);
			oI(true);
			await base.I(true, true);
			await base.ProcessAsync();
			// User authentication starts only after base.ProcessAsync returns; the ejn checks in A
			// and ProcessInitMessage depend on this order.
			await AuthenticateUser("ssh-connection");
			((ServerSession)this).f();
		}

		public virtual async Task DoDisconnect()
		{
			await L(false);
		}

		public async Task TransportHeartBeat()
		{
			await ProcessPendingAsync();
		}

		/// <summary>
		/// The returned text is channel.d(); RequestPty, StartService and the UpdateTerminalSize
		/// setting take that text and turn it back into the channel through qt.
		/// </summary>
		public async Task<string> OpenChannel(string strChannelType)
		{
			FileEntry channel = await MC(strChannelType, null);
			return channel.d().ToString();
		}

		public async Task<string> OpenTcpChannel(string strHost, int iPort, string strOriginHost, int iOriginPort)
		{
			FileEntry channel = await p(strHost, iPort, strOriginHost, iOriginPort);
			return channel.d().ToString();
		}

		public async Task RequestPty(string strChannelId, string ptyType, int screenWidth, int screenHeight, bool isPixels, string termModes)
		{
			await SendChannelRequestPty(qt(strChannelId), ptyType, screenWidth, screenHeight, isPixels, termModes);
		}

		public async Task StartService(string strChannelId, string strServiceName, string subsystem)
		{
			await SendChannelRequestStartService(qt(strChannelId), strServiceName, subsystem);
		}

		protected internal override void H()
		{
			this.WQ(22);
		}

		protected internal override string Y(string[] clientAlgs, string[] serverAlgs)
		{
			return Mp(clientAlgs, serverAlgs);
		}

		/// <summary>
		/// These overloads store exchange values for other members. SendEcDh passes its own ECDH
		/// public key to J(byte[]), HandleKexReply passes the server's value to D, and s, SetPubKey
		/// and HandleGexGroup read the stored fields.
		/// </summary>
		public  override void J(SshPacket a)
		{
			eke = a;
		}
		public  override void D(SshPacket a)
		{
			ekf = a;
		}
		public  override void J(byte[] bytes)
		{
			ell = bytes;
		}
		public  override void D(byte[] bytes)
		{
			elk = bytes;
		}
		/// <summary>
		/// Computes the shared secret into ekd. For the ECDH family, the server's bytes in elk are
		/// paired with the curve of the client's own key elj. For other algorithms, KeyDerivation.S
		/// combines ekf, eke, ekc, eka and ekb.
		/// </summary>
		private void SetPubKey()
		{
			if (KexAlgorithms.S(ejh))
			{
				byte[] pk = null;
				EcdhKeyPair kp = new EcdhKeyPair(elj.L, elk);
				try
				{
					pk = CryptoUtil.Z(elj, kp);
				}
				catch (Exception ex)
				{
					// An ECDH failure is reported through c with 1038 and does not throw, so ekd
					// is then built from a null value; the Diffie-Hellman branch below throws 1038
					// instead.
					c(1038, SftpException.V(ex));
				}

				ekd = new SshPacket(1, pk);
			}
			else
			{
				try
				{
					ekd = new SshPacket(1, KeyDerivation.S(ekf, eke, ekc, eka, ekb));
				}
				catch (Exception e)
				{
					throw new SftpException(1038, "Diffie Hellman failed. " + e.Message);
				}
			}
		}

		 public override void s()
		{
            // GlobalSettings.adk selects SetPubKey. Otherwise the same ECDH steps run inline, and
            // plain Diffie-Hellman uses ekf.E(ekc, eka) instead of KeyDerivation.S.
            if (GlobalSettings.adk) SetPubKey();

			else if (KexAlgorithms.S(ejh))
			{
				byte[] pk = null;
				EcdhKeyPair kp = new EcdhKeyPair(elj.L, elk);
				try
				{
					pk = CryptoUtil.Z(elj, kp);
				}
				catch (Exception ex)
				{
					c(1038, SftpException.V(ex));
				}

				ekd = new SshPacket(1, pk);
			}
			else
			{
				ekd = ekf.E(ekc, eka);
			}
		}
		public override  void I(string strValue)
		{
			eko = strValue;
		}
		public override void H(string strValue)
		{
			ekp = strValue;
		}
		/// <summary>
		/// Returns what H last stored; the ServerSSHVersion setting in W reads it this way.
		/// </summary>
		public override string k()
		{
			return ekp;
		}
		public override void s(byte[] bytesMacKey)
		{
			ekq = bytesMacKey;
		}
		public override void k(byte[] bytesMacKey)
		{
			ekr = bytesMacKey;
		}
		/// <summary>
		/// After the base handling, ejh decides which first exchange message is sent: group
		/// exchange goes to SendGex, the ECDH family goes to SendEcDh, and any other algorithm
		/// sends the client's value for a fixed group.
		/// </summary>
		protected internal override async Task HandleMessageAsync(PacketBuffer buffMsg)
		{
			await base.HandleMessageAsync(buffMsg);
			if (KexAlgorithms.d(ejh))
			{
				await SendGex();
			}
			else if (KexAlgorithms.S(ejh))
			{
				await SendEcDh();
			}
			else
			{
				// The group has to be selected before GetPublicValueE is read, since the public
				// value depends on it.
				SelectDhGroup();
				qS("Sending Diffie-Hellman key exchange initialization request.");
				buffMsg = fW(30);
				buffMsg.Rv(GetPublicValueE().D());
				await K(buffMsg, true);
			}
		}
		protected internal async Task SendGex()
		{
			qS("Sending Diffie-Hellman Group key exchange initialization request.");
			PacketBuffer request = fW(34);
			// The three values are the minimum, preferred and maximum group sizes: 1024, ekh (2048
			// unless changed) and 8192.
			request.RT(1024);
			request.RT(ekh);
			request.RT(8192);
			await K(request, true);
		}
		protected internal async Task SendEcDh()
		{
			qS("Sending ECDH key exchange initialization request.");
			try
			{
				PacketBuffer request = fW(30);
				AsymmetricAlgorithm ecdh = CryptoUtil.Z("ecdh");
				// The curve index and the exchange hash follow the algorithm name. A name outside
				// these four keeps the default curve of CryptoUtil.Z("ecdh") and leaves ekl
				// unchanged.
				if (ejh.Equals("ecdh-sha2-nistp256"))
				{
					CryptoUtil.C(ecdh, 0);
					ekl = CryptoUtil.f("SHA256");
				}
				else if (ejh.Equals("ecdh-sha2-nistp384"))
				{
					CryptoUtil.C(ecdh, 1);
					ekl = CryptoUtil.f("SHA384");
				}
				else if (ejh.Equals("ecdh-sha2-nistp521"))
				{
					CryptoUtil.C(ecdh, 2);
					ekl = CryptoUtil.f("SHA512");
				}
				else if (ejh.Equals("curve25519-sha256") || ejh.Equals("curve25519-sha256@libssh.org"))
				{
					CryptoUtil.C(ecdh, 5);
					ekl = CryptoUtil.f("SHA256");
				}
				elj = (EcdhKeyPair)CryptoUtil.g(ecdh, true);
				byte[] publicKey;
				// The curve25519 names send the raw key bytes from elj.G, while the NIST curves
				// send elj.e(false); the same bytes go to J so the exchange hash can use them
				// later.
				if (ejh.Equals("curve25519-sha256") || ejh.Equals("curve25519-sha256@libssh.org"))
				{
					publicKey = elj.G;
				}
				else
				{
					publicKey = elj.e(false);
				}
				J(publicKey);
				request.Rv(publicKey);
				await K(request, true);
			}
			catch (CryptographicException ex)
			{
				// Only CryptographicException is rewrapped as 1038; other exceptions pass through
				// unchanged.
				throw new SftpException(1038, SftpException.V(ex));
			}
		}
		protected internal async Task HandleGexGroup(PacketBuffer buffMsg)
		{
			// The server's group reply carries two values, stored in order as eka and ekb; eka.J()
			// gives the bit size used to size the private exponent.
			eka = new SshPacket(1, buffMsg.oK());
			ekb = new SshPacket(1, buffMsg.oK());
			int bits = eka.J();
			try
			{
				// Group exchange uses SHA256 only when ejh equals KexAlgorithms.H, and SHA1 for
				// every other group exchange name.
				if (ejh.Equals(KexAlgorithms.H))
				{
					ekl = CryptoUtil.f("SHA256");
				}
				else
				{
					ekl = CryptoUtil.f("SHA1");
				}
			}
			catch (CryptographicException ex)
			{
				throw new SftpException(1034, "Cannot set diffie-hellman group: " + SftpException.V(ex));
			}
			// The private exponent is bits / 8 random bytes: a 2048-bit group gives 256 bytes.
			SetPrivateExponent(new SshPacket(1, CryptoUtil.PW(bits / 8)));
			qS("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + bits.ToString() + " bits.");
			buffMsg = fW(32);
			buffMsg.Rv(eke.D());
			await K(buffMsg, true);
		}
		protected internal async Task HandleKexReply(PacketBuffer buffMsg)
		{
			qS("Verifying server's Diffie-Hellman key exchange response.");
			byte[] hostKeyBlob = buffMsg.oK();
			SetHostKeyBlob(hostKeyBlob);
			byte[] caKey = GlobalSettings.X;
			bool certValid = false;
			string keyInfo = "";
			string keyInfo2 = "";
			PublicKeyInfo hostKey = null;
			// The received key is built one of three ways. For the RSA certificate type,
			// CheckSignedHostKey extracts the key, the CA key and the validity result; qb(eji)
			// types are parsed from the blob together with two info strings; every other type is
			// wrapped raw as type 10.
			if (FileHelper.Vk(eji, "ssh-rsa-cert-v01@openssh.com"))
			{
				Hashtable result = CheckSignedHostKey(hostKeyBlob);
				hostKey = new PublicKeyInfo(10, (byte[])ChannelDictionary.d(result, "HostKey"), "", "");
				caKey = (byte[])ChannelDictionary.d(result, "CAKey");
				certValid = FileHelper.Vk("true", (string)ChannelDictionary.d(result, "Result"));
			}
			else if (qb(eji))
			{
				hostKey = new PublicKeyInfo(hostKeyBlob);
				keyInfo = hostKey.MB();
				keyInfo2 = hostKey.MK();
			}
			else
			{
				hostKey = new PublicKeyInfo(10, hostKeyBlob, "", "");
			}

			// Only the first exchange of a session runs the trust decision; a renegotiation
			// instead requires the same key as before.
			if (m_currentServerHostKey == null)
			{
				m_currentServerHostKey = hostKey;
				// The decision starts from m_acceptServerHostKey and is passed as a one-element
				// array, so FireSSHServerAuthentication can overwrite it. Later steps either set
				// it or keep it, and a false value at the end throws 1030.
				bool[] accept = new bool[] { m_acceptServerHostKey };
				if (m_serverHostKey != null)
				{
					DA trustedKey = m_serverHostKey.Dl();
					DA currentKey = m_currentServerHostKey.Dl();
					if (trustedKey != null && currentKey != null)
					{
						accept[0] = trustedKey.Equals(currentKey);
					}
				}
				string fingerprint = m_currentServerHostKey.Z(SourceFingerprintHashAlg());
				// The fingerprint list can only turn a false decision into true.
				if (m_acceptServerHostKeyFingerPrint != null && m_acceptServerHostKeyFingerPrint.Length > 0)
				{
					string[] acceptedPrints = FileHelper.x(m_acceptServerHostKeyFingerPrint, ",", true, false);
					if (acceptedPrints != null && acceptedPrints.Length != 0)
					{
						for (int idx = 0; !accept[0] && idx < acceptedPrints.Length; idx++)
						{
							accept[0] |= FileHelper.Vk(fingerprint, acceptedPrints[idx]);
						}
						// The other hash algorithms are tried only after no match in
						// SourceFingerprintHashAlg. Example: with SHA256 as the source and an MD5
						// fingerprint listed, SHA256 is skipped here, SHA1 is tried, then MD5
						// matches.
						if (!accept[0])
						{
							string[] hashAlgs = new string[] { "SHA256", "SHA1", "MD5" };
							for (int h1 = 0; h1 < hashAlgs.Length; h1++)
							{
								if (FileHelper.Vk(hashAlgs[h1], SourceFingerprintHashAlg())) continue;
								string otherPrint = m_currentServerHostKey.Z(hashAlgs[h1]);
								for (int idx = 0; !accept[0] && idx < acceptedPrints.Length; idx++)
								{
									accept[0] |= FileHelper.Vk(otherPrint, acceptedPrints[idx]);
								}
								if (accept[0]) break;
							}
						}
					}
				}
				// A certificate that passed CheckSignedHostKey is accepted when its CA key equals,
				// by FileHelper.u, the key decoded from m_serverCAPubKey.
				if (!accept[0] & certValid && caKey.Length != 0 && !FileHelper.ES(m_serverCAPubKey))
				{
					if (FileHelper.u(caKey, GetRawSigHostKey(m_serverCAPubKey, null))) accept[0] = true;
				}
				string validationInfo = "";
				if (qb(eji))
				{
					string[] status1 = new string[1];
					string[] status2 = new string[1];
					uint status = 0u;
					bool validated = false;
					try
					{
						status = yR.W(m_currentServerHostKey, new PromptList(), "", "", 0, "", "", status1, status2);
						validated = true;
					}
					catch (Exception)
					{
					}
					// When the key type passes qb, a failed validation rejects the key; a validation
					// that throws keeps the earlier decision; a passed validation accepts it only when
					// no stored key or fingerprint list has been configured, and otherwise keeps the
					// earlier decision.
					if (validated && status != 0u) accept[0] = false;
					else if (validated && m_serverHostKey == null && FileHelper.ES(m_acceptServerHostKeyFingerPrint)) accept[0] = true;
					// status2 from yR.W becomes the validation text passed to the event.
					if (!FileHelper.ES(status2[0])) validationInfo = status2[0];
				}
				// m_fingerprintKey is set only across the callback, so the SSHFingerPrint settings
				// can be read from within the handler.
				m_fingerprintKey = m_currentServerHostKey;
				FireSSHServerAuthentication(hostKeyBlob, fingerprint, eji, keyInfo, keyInfo2, validationInfo, accept);
				m_fingerprintKey = null;
				if (!accept[0])
				{
					throw new SftpException(1030, "Server's host key has been rejected by user.");
				}
			}
			else
			{
				// The new key's Dl() must equal the first key's Dl(); if either is null, the keys
				// count as different and the exchange fails with 1030.
				qS("Verifying that server's host key matches original.");
				DA newKey = hostKey.Dl();
				DA originalKey = m_currentServerHostKey.Dl();
				bool matches = false;
				if (newKey != null && originalKey != null)
				{
					matches = newKey.Equals(originalKey);
				}
				if (!matches)
				{
					throw new SftpException(1030, "Server's host key was different during key renegotiation.");
				}
				qS("Verified server's host key matched original.");
			}
			// The server's exchange value is stored before the exchange hash is computed: raw
			// bytes for the ECDH family, wrapped in an SshPacket for Diffie-Hellman.
			if (KexAlgorithms.S(ejh))
			{
				D(buffMsg.oK());
			}
			else
			{
				D(new SshPacket(1, buffMsg.oK()));
			}
			byte[] signature = buffMsg.oK();
			ComputeExchangeHashCore();
			// A key received as an RSA certificate is verified with plain "ssh-rsa", the signature
			// algorithm inside the certificate.
			string sigAlg = eji.Equals("ssh-rsa-cert-v01@openssh.com") ? "ssh-rsa" : eji;
			if (!n(m_currentServerHostKey, sigAlg, signature, GetExchangeHash()))
			{
				throw new SftpException(1031, "Cannot verify server host key.");
			}
			qS("Diffie-Hellman key exchange complete. Calculating key sets.");
			DeriveKeys();
			// Keys are derived before Q is called, since Q hands them to ConfigureOutbound; when
			// ejo is set, Q is not called here.
			if (!ejo)
			{
				await Q();
			}
		}
		protected internal override async Task Q()
		{
			qS("Sending new key packet to server. Setting client keys.");
			await K(fW(21), true);
			// Outbound keys are switched only after K has been awaited for this packet.
			ConfigureOutbound(ekw, eky, ekx, ekz, ela, eld);
		}
		protected internal override void A()
		{
			qS("Received new key packet from server. Setting server keys.");
			ConfigureInbound(ele, elg, elf, elh, eli, elm);
		}

			/// <summary>
			/// Picks the signature algorithm for the local key. For each configured entry, the
			/// branch that matches GetBufferedLength() either returns a name or falls through to
			/// the next entry. If none matches, it throws 1032, with a different message depending
			/// on whether any algorithm was configured.
			/// </summary>
			private string GetPublicKeyAuthSigAlg()
		{
			string delim = ",";

			// The delimiter is appended so that the list passed to FileHelper.x is "," when y()
			// returns null.
			string m = delim;


			string mySignatureAlg = this.y();
			if (mySignatureAlg != null)
			{
				m = mySignatureAlg + m;
			}

			string[] mySigAlgs = FileHelper.x(m, ",", true, true);
			// A null server list skips the server-preference check in the first branch.
			string[] serverSigAlgs = ena.Length > 0 ? FileHelper.x(ena, ",", true, true) : null;


			for (int idx = 0; idx < mySigAlgs.Length; idx++)
			{
				string key_alg = mySigAlgs[idx].Trim();
				if (GetBufferedLength() == 1)
				{
					if (serverSigAlgs != null)
					{
						// When the server sent its list, rsa-sha2-256 is preferred over
						// rsa-sha2-512, whatever the current entry. Example: client
						// "rsa-sha2-512,ssh-rsa" and server "rsa-sha2-256,rsa-sha2-512" give
						// rsa-sha2-512, because the client list lacks rsa-sha2-256.
						if (FileHelper.Vy(mySigAlgs, "rsa-sha2-256") && FileHelper.Vy(serverSigAlgs, "rsa-sha2-256"))
						{
							return "rsa-sha2-256";
						}
						if (FileHelper.Vy(mySigAlgs, "rsa-sha2-512") && FileHelper.Vy(serverSigAlgs, "rsa-sha2-512"))
						{
							return "rsa-sha2-512";
						}
					}

					if (FileHelper.ES(mySignatureAlg) || FileHelper.Vk(key_alg, "ssh-rsa"))
					{
						return "ssh-rsa";
					}
					if (FileHelper.Vk(key_alg, "rsa-sha2-256"))
					{
						return "rsa-sha2-256";
					}
					if (FileHelper.Vk(key_alg, "rsa-sha2-512"))
					{
						return "rsa-sha2-512";
					}

					if (FileHelper.Vk(key_alg, "rsa-sha2-256-cert-v01@openssh.com"))
					{
						return "rsa-sha2-256-cert-v01@openssh.com";
					}

					if (FileHelper.Vk(key_alg, "rsa-sha2-512-cert-v01@openssh.com"))
					{
						return "rsa-sha2-512-cert-v01@openssh.com";
					}

				}

				if (GetBufferedLength() == 2)
				{
					if (FileHelper.ES(mySignatureAlg) || FileHelper.Vk(key_alg, "ssh-dss"))
					{
						return "ssh-dss";
					}
				}

				if (GetBufferedLength() == 3)
				{
					if (FileHelper.ES(mySignatureAlg) ||
					(FileHelper.Vk(key_alg, "ecdsa-sha2-nistp256")) ||
					(FileHelper.Vk(key_alg, "ecdsa-sha2-nistp384")) ||
					(FileHelper.Vk(key_alg, "ecdsa-sha2-nistp521")))
					{
						// For the third branch, the returned name is the type string read from the
						// key's own blob, not the configured entry.
						byte[] privKeyBuf = GetPublicKeyBlob(Ea());
						PacketBuffer buff = new PacketBuffer(privKeyBuf);
						return buff.od();
					}
				}

				if (GetBufferedLength() == 4)
				{
					if (FileHelper.ES(mySignatureAlg) || FileHelper.Vk(key_alg, "ssh-ed448"))
					{
						return "ssh-ed448";
					}

					if (FileHelper.ES(mySignatureAlg) || FileHelper.Vk(key_alg, "ssh-ed25519"))
					{
						return "ssh-ed25519";
					}
				}

				// The x509 names are accepted only when Ea().DK() is false.
				if ((GetBufferedLength() == 1) && (!Ea().DK()))
				{
					if (FileHelper.Vk(key_alg, "x509v3-sign-rsa"))
					{
						return "x509v3-sign-rsa";
					}
				}
				if ((GetBufferedLength() == 2) && (!Ea().DK()))
				{
					if (FileHelper.Vk(key_alg, "x509v3-sign-dss"))
					{
						return "x509v3-sign-dss";
					}
				}
			}

			if (FileHelper.ES(mySignatureAlg))
			{
				string erxm = "Cannot find a valid client signing algorithm.";
				throw new SftpException(1032, erxm);
			}

			string erxm2 = "The client signing algorithm is not available: " + mySignatureAlg;
			throw new SftpException(1032, erxm2);
		}

		protected internal async Task AuthenticateUser(string strService)
		{
			// The userauth service is requested before any authentication packet is sent.
			await qX("ssh-userauth");
			qS("Authenticating user for service \"" + strService + "\".");
			PacketBuffer request = fW(50);
			request.C(m_userName, "UTF-8");
			request.C(strService, "US-ASCII");
			// The first request only probes. A 52 reply ends authentication without running the
			// loop; any other reply supplies the method list, read with od().
			if (m_useNone)
			{
				request.C("none", "US-ASCII");
			}
			else
			{
				request.RC("");
				request.e(false);
			}
			qS("Requesting user's authentication mechanism list from SSH host.");
			PacketBuffer response = await EncryptPacketAsync(request, new byte[] { 52, 51 });
			string methods = "";
			if (qj(response) != 52)
			{
				methods = response.od();
			}
			// The tried slots used are 2 for password, 3 for public key, 4 for
			// keyboard-interactive and 5 for GSS-API; slot 0 is set at the start.
			bool[] tried = new bool[7];
			tried[0] = true;
			// The agent window is looked up once, and only when m_pageantAuth is non-zero, so with
			// 0 the agent path is never taken.
			IntPtr pageantWindow = m_pageantAuth != 0 ? FindWindow("Pageant", "Pageant") : IntPtr.Zero;
			bool retryPassword = false;

			// Each pass takes the first eligible method in a fixed order: custom, public key,
			// GSS-API, password, keyboard-interactive. The loop ends on a 52 reply, and a pass
			// with no eligible method throws 1032 with the offered list.
			while (qj(response) != 52)
			{
				string[] available = FileHelper.VV(methods, ",");
				string method = "Anonymous";
				request = fW(50);
				request.C(m_userName, "UTF-8");
				request.C(strService, "US-ASCII");

				if (AuthMode() == 6)
				{
					qS("Attempting custom authentication.");
					while (true)
					{
						string token = await fl(response.K());
						string[] credentials = new string[] { token };
						FireSSHCustomAuth(credentials);
						// Custom mode replaces the request with a raw packet built from RT(0),
						// q(0) and fY of the handler's token, and repeats until the reply is 52 or
						// 51.
						request = new PacketBuffer();
						request.RT(0);
						request.q(0);
						request.j(await fY(credentials[0]));
						response = await EncryptPacketAsync(request, GlobalSettings.X);
						if (qj(response) == 52 || qj(response) == 51) break;
					}
				}
				else if (FileHelper.Vy(available, "publickey") && (GetBufferedLength() != 0 || m_pageantAuth == 2 || pageantWindow != IntPtr.Zero) && !tried[3])
				{
					// Public key is eligible when the server offers it, a local key exists or the
					// agent is forced or found, and it has not been marked tried.
					method = "Public key";
					qS("Attempting public key authentication.");
					// Since the window is looked up only for non-zero modes, this path runs with
					// mode 1 or 2: forced, or no local key while the window exists.
					if (m_pageantAuth == 2 || (GetBufferedLength() == 0 && pageantWindow != IntPtr.Zero))
					{
						qS("PageantAuth is enabled, attempting Pageant authentication.");
						try
						{
							response = await AgentSign(strService, response);
							qS("Pageant authentication succeeded.");
						}
						catch (Exception ex)
						{
							qS("Pageant authentication falied: " + ex.Message);
							// In mode 2 an agent failure ends authentication; in mode 1 public key
							// is marked tried and the next pass picks another method.
							if (m_pageantAuth == 2)
							{
								throw;
							}
							if (m_pageantAuth == 1)
							{
								tried[3] = true;
								continue;
							}
						}
					}
					else
					{
						byte[] publicKeyBlob = GlobalSettings.X;
						string signatureAlgorithm = "";
						int keyType = 0;
						string hashAlgorithm = "";
						CR signer = null;
						// A local signer is built only when Ea() is non-null and Ea().DR() is
						// true. Mn() selects the algorithm: 1 RSA, 2 DSS with SHA1, 3 ECDSA with a
						// hash matching curve 0, 1 or 2, and 4 Ed25519 or Ed448 for curves 3 and
						// 4.
						if (Ea() != null && Ea().DR())
						{
							try
							{
								signer = new CR(null, ((GlobalSettings)this).Y);
								signer.V(Ea());
								keyType = Ea().Mn();
								if (keyType == 1)
								{
									signatureAlgorithm = "ssh-rsa";
								}
								else if (keyType == 2)
								{
									hashAlgorithm = "SHA1";
									signatureAlgorithm = "ssh-dss";
								}
								else if (keyType == 3)
								{
									int curve = ((EcdhKeyPair)yR.S(Ea())).L;
									if (curve == 0)
									{
										hashAlgorithm = "SHA256";
										signatureAlgorithm = "ecdsa-sha2-nistp256";
									}
									else if (curve == 1)
									{
										hashAlgorithm = "SHA384";
										signatureAlgorithm = "ecdsa-sha2-nistp384";
									}
									else if (curve == 2)
									{
										hashAlgorithm = "SHA512";
										signatureAlgorithm = "ecdsa-sha2-nistp521";
									}
								}
								else if (keyType == 4)
								{
									int curve = ((EcdhKeyPair)yR.K(Ea())).L;
									if (curve == 3)
									{
										signatureAlgorithm = "ssh-ed25519";
									}
									else if (curve == 4)
									{
										signatureAlgorithm = "ssh-ed448";
									}
								}
								publicKeyBlob = GetPublicKeyBlob(Ea());
							}
							catch (Exception)
							{
								// Any failure while preparing the signer drops it, so the
								// certificate or GetPublicKeyAuthSigAlg path below is used
								// instead.
								if (signer.p()) signer.g();
								signer.d();
								signer = null;
							}
						}
						if (signer == null)
						{
							// Without a signer, a configured SignedSSHCert supplies both the blob
							// and the algorithm name; otherwise GetPublicKeyAuthSigAlg picks the
							// name and fu builds the blob.
							if (!FileHelper.ES(m_signedSSHCert))
							{
								string[] certType = new string[1];
								publicKeyBlob = GetRawSigHostKey(m_signedSSHCert, certType);
								signatureAlgorithm = certType[0];
								if (publicKeyBlob.Length == 0) qS("Failed to parse 'SignedSSHCert': \"" + m_signedSSHCert + "\".");
							}
							else
							{
								signatureAlgorithm = GetPublicKeyAuthSigAlg();
								publicKeyBlob = fu(signatureAlgorithm);
								if (!(Y() < 2)) MA(2, "Selected public key signature algorithm: " + signatureAlgorithm);
							}
						}
						// This first request carries a false flag and no signature; only a 60
						// reply leads on to the signed request.
						request.C("publickey", "US-ASCII");
						request.e(false);
						request.RC(signatureAlgorithm);
						request.Rv(publicKeyBlob);
						response = await EncryptPacketAsync(request, new byte[] { 60, 51, 52 });
						if (qj(response) == 60)
						{
							request = fW(50);
							request.C(m_userName, "UTF-8");
							request.C(strService, "US-ASCII");
							request.C("publickey", "US-ASCII");
							request.e(true);
							request.RC(signatureAlgorithm);
							request.Rv(publicKeyBlob);
							// The signed data is the session identifier followed by request.n(5)
							// of the signed request.
							PacketBuffer signedData = new PacketBuffer();
							signedData.Rv(GetSessionIdentifier());
							signedData.j(request.n(5));
							if (signer != null)
							{
								try
								{
									// RSA passes the whole data with y(6); DSS and ECDSA pass a
									// digest made with hashAlgorithm after y(4161); Ed keys pass
									// the data directly.
									if (keyType == 1)
									{
										signer.y(6);
										signer.j(signedData.K());
									}
									else if (keyType == 2 || keyType == 3)
									{
										HashAlgorithm hash = CryptoUtil.f(hashAlgorithm);
										byte[] digest = hash.ComputeHash(signedData.K());
										signer.y(4161);
										signer.j(digest);
									}
									else if (keyType == 4)
									{
										signer.j(signedData.K());
									}
									signer.q();
									byte[] signature = signer.V();
									// ECDSA output is split into two equal halves, each turned
									// into a value by CryptoUtil.PI; a 64-byte signature gives two
									// 32-byte halves.
									if (keyType == 3)
									{
										PacketBuffer ecSignature = new PacketBuffer();
										int half = signature.Length / 2;
										ecSignature.Rv(CryptoUtil.PI(FileHelper.h(signature, 0, half)));
										ecSignature.Rv(CryptoUtil.PI(FileHelper.h(signature, half, half)));
										signature = ecSignature.K();
									}
									// The length counts the name, the signature and their two
									// 4-byte length fields: "ssh-rsa" with a 256-byte signature
									// gives 7 + 256 + 8 = 271.
									request.RT(signatureAlgorithm.Length + signature.Length + 8);
									request.RC(signatureAlgorithm);
									request.Rv(signature);
								}
								finally
								{
									if (signer.p()) signer.g();
									signer.d();
									signer = null;
								}
							}
							else u(request, signedData.K(), signatureAlgorithm);
							response = await EncryptPacketAsync(request, new byte[] { 52, 51 });
							// With m_allowRejectedSignature, a 51 reply whose last byte is 0, the
							// position later read as the partial-success flag, is replaced by
							// fW(52) and so treated as success.
							if (qj(response) == 51 && m_allowRejectedSignature && response.T(response.h() - 1) == 0)
							{
								response = fW(52);
							}
						}
					}
					if (m_doNotRepeatAuthMethods)
					{
						tried[3] = true;
					}
				}
				else if (GlobalSettings.adj && FileHelper.Vy(available, "gssapi-with-mic") && AuthMode() == 5 && !tried[5])
				{
					// GSS-API needs GlobalSettings.adj, the server's offer and AuthMode 5; the
					// mechanism list comes from KexAlgorithms.j of the GssapiMechanisms setting.
					method = "GSS-API with MIC";
					qS("Attempting GSS-API with MIC authentication.");
					request.C("gssapi-with-mic", "US-ASCII");
					GssapiContext context = new GssapiContext();
					try
					{
						string[] mechanisms = KexAlgorithms.j(GssapiMechanisms());
						request.RT(mechanisms.Length);
						for (int idx = 0; idx < mechanisms.Length; idx++)
						{
							AsnObjectId oid = new AsnObjectId();
							oid.VV(mechanisms[idx]);
							request.Rv(oid.Eo());
						}
						response = await EncryptPacketAsync(request, new byte[] { 60, 51 });
						if (qj(response) == 60)
						{
							string realm = m_kerberosRealm;
							context.g(KexAlgorithms.x(response.oK()));
							bool kerberos = context.x();
							bool hasPassword = Password() != null && Password().Length > 0;
							// The default realm is looked up only for Kerberos with no realm set,
							// and only when B() is empty or a password is given.
							if (kerberos && (realm == null || realm.Length == 0) && ((B() == null || B().Length == 0) | hasPassword))
							{
								qS("Looking up default Kerberos Realm.");
								realm = context.y((string)null);
							}
							if (realm != null && realm.Length != 0)
							{
								qS("Using Kerberos Realm '" + realm + "'.");
							}
							// With a password, credentials are acquired for the user name, with
							// "@" and the realm appended for Kerberos.
							if (hasPassword)
							{
								context.T(UserName() + (kerberos ? "@" + realm : ""), (string)null, Password());
							}
							string principal = B();
							// Without a configured principal, Kerberos uses "host/" followed by
							// m(), "@" and the realm.
							if (kerberos && (principal == null || principal.Length == 0))
							{
								principal = "host/" + m() + "@" + realm;
							}
							if (kerberos)
							{
								qS("Acquiring client Kerberos credentials with service principal '" + principal + "'.");
							}
							PacketBuffer micData = new PacketBuffer();
							micData.Rv(GetSessionIdentifier());
							micData.Z((byte)50);
							micData.C(m_userName, "UTF-8");
							micData.C(strService, "US-ASCII");
							micData.RC("gssapi-with-mic");
							context.V(principal, false);
							byte[] serverToken = null;
							byte[] clientToken = null;
							bool continueNeeded = true;
							// Tokens are exchanged until context.T reports that no more are
							// needed. A reply other than 61 breaks out of the loop, and the MIC is
							// still sent afterwards.
							while (continueNeeded)
							{
								qS("Calling InitializeSecurityContext." + (serverToken == null ? "" : " Server Token has " + serverToken.Length.ToString() + " bytes."));
								continueNeeded = context.T(principal, m_kerberosDelegation, false, serverToken, out clientToken);
								if (continueNeeded)
								{
									request = fW(61);
									request.Rv(clientToken);
									response = await EncryptPacketAsync(request, new byte[] { 61, 51 });
									if (qj(response) != 61)
									{
										qS("GSSAPI-WITH-MIC authentication failed - invalid server response");
										break;
									}
									serverToken = response.oK();
								}
							}
							// A token left over from the last round is sent with fS, without
							// waiting for a reply.
							if (clientToken != null && clientToken.Length != 0)
							{
								request = fW(61);
								request.Rv(clientToken);
								await fS(request);
							}
							qS("Authenticating with username '" + context.y() + "'.");
							qS("Signing GSSAPI MIC packet.");
							// The MIC covers micData, built before the token exchange from the
							// session identifier, the user, the service and the method name.
							byte[] mic = context.x(micData.K());
							request = fW(66);
							request.Rv(mic);
							response = await EncryptPacketAsync(request, new byte[] { 52, 51, 64 });
						}
					}
					finally
					{
						// context.e() runs even when the exchange throws.
						context.e();
					}
					if (m_doNotRepeatAuthMethods)
					{
						tried[5] = true;
					}
				}
				else if (FileHelper.Vy(available, "password") && m_password != null && m_password.Length > 0 && !tried[2])
				{
					// Password is eligible only when it is offered, m_password is non-empty and it
					// has not been tried. On the retry pass the event asks for a new password
					// first, and a null answer becomes an empty string.
					method = "Password";
					qS("Attempting password authentication.");
					if (retryPassword)
					{
						string[] passwordPrompt = new string[] { "" };
						FireSSHKeyboardInteractive("", "Please enter the password.", "Password: ", passwordPrompt, true);
						m_password = passwordPrompt[0] == null ? "" : passwordPrompt[0];
					}
					request.C("password", "US-ASCII");
					request.e(false);
					request.C(m_password, "UTF-8");
					response = await EncryptPacketAsync(request, new byte[] { 52, 51, 60 });
					// A 60 reply asks for a password change: the request carries a true flag, the
					// old password and the new one, and m_password is updated unless the reply is
					// 51.
					if (qj(response) == 60)
					{
						qS("SSHHost has requested that the user change their password.");
						string[] newPassword = new string[] { "" };
						FireSSHKeyboardInteractive("", "Please enter a new password.", "New password: ", newPassword, true);
						if (newPassword[0] == null)
						{
							newPassword[0] = "";
						}
						qS("Requesting new user password.");
						request = fW(50);
						request.C(m_userName, "UTF-8");
						request.C(strService, "US-ASCII");
						request.C("password", "US-ASCII");
						request.e(true);
						request.C(m_password, "UTF-8");
						request.C(newPassword[0], "UTF-8");
						response = await EncryptPacketAsync(request, new byte[] { 52, 51 });
						if (qj(response) != 51)
						{
							m_password = newPassword[0];
						}
					}
					if (m_doNotRepeatAuthMethods)
					{
						tried[2] = true;
					}
				}
				else if (FileHelper.Vy(available, "keyboard-interactive") && !tried[4])
				{
					// Each 60 reply is answered with one response per prompt and the loop repeats;
					// a 52 or 51 reply ends it.
					method = "Keyboard-Interactive";
					qS("Attempting keyboard-interactive authentication.");
					request.C("keyboard-interactive", "US-ASCII");
					request.RC("");
					request.RC("");
					response = await EncryptPacketAsync(request, new byte[] { 52, 60, 51 });
					while (qj(response) == 60)
					{
						string name = response.od();
						string instruction = response.od();
						// The third string of the request is read and discarded.
						response.od();
						int promptCount = response.ob();
						string[] answer = new string[] { "" };
						request = fW(61);
						request.RT(promptCount);
						if (promptCount == 0)
						{
							FireSSHKeyboardInteractive(name, instruction, "", answer, false);
						}
						else
						{
							for (int idx = 0; idx < promptCount; idx++)
							{
								string prompt = response.od();
								bool echo = response.l();
								// Only a prompt that matches m_passwordPrompt is pre-filled with
								// m_password; the event can still change the answer.
								if (tR.e(prompt.ToLower(CultureInfo.InvariantCulture).Trim(), m_passwordPrompt.ToLower(CultureInfo.InvariantCulture)))
								{
									answer[0] = m_password;
								}
								FireSSHKeyboardInteractive(name, instruction, prompt, answer, echo);
								if (answer[0] == null)
								{
									answer[0] = "";
								}
								request.RC(answer[0]);
								// The answer is cleared after each prompt so that one prompt's
								// text is not carried into the next.
								answer[0] = "";
							}
						}
						response = await EncryptPacketAsync(request, new byte[] { 52, 60, 51 });
					}
					if (m_doNotRepeatAuthMethods)
					{
						tried[4] = true;
					}
				}
				else
				{
					throw new SftpException(1032, "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + methods + ".");
				}

				// A 51 reply updates the offered methods from its list and reads the
				// partial-success flag. With partial success the loop continues with the new list.
				if (qj(response) == 51)
				{
					methods = response.od();
					bool partialSuccess = response.l();
					if (!partialSuccess)
					{
						// After a failed password attempt, with fallback or try-all set, password
						// is unmarked once and the next pass prompts for it; retryPassword stops a
						// second round.
						if ((m_fallbackKeyboardAuth || m_tryAllAvailableAuth) && FileHelper.Vy(available, "password") && tried[2] && !retryPassword)
						{
							tried[2] = false;
							retryPassword = true;
							continue;
						}
						// The next pass reselects in the fixed order, so keyboard-interactive runs
						// only if no earlier method is still eligible.
						if (m_fallbackKeyboardAuth && FileHelper.Vy(available, "keyboard-interactive") && !tried[4])
						{
							qS(method + " authentication failed. Attemping keyboard-interactive authentication.");
							continue;
						}
						// With TryAllAvailableAuthMethods, the loop goes on while any method still
						// passes its own eligibility test.
						bool canTryAnother = m_tryAllAvailableAuth &&
							((FileHelper.Vy(available, "password") && !tried[2] && m_password != null && m_password.Length > 0) ||
							(FileHelper.Vy(available, "publickey") && !tried[3] && (GetBufferedLength() != 0 || m_pageantAuth == 2 || pageantWindow != IntPtr.Zero)) ||
							(FileHelper.Vy(available, "gssapi-with-mic") && !tried[5] && GlobalSettings.adj && AuthMode() == 5) ||
							(FileHelper.Vy(available, "keyboard-interactive") && !tried[4]));
						if (canTryAnother)
						{
							qS(method + " authentication failed.");
							continue;
						}
						string reason = "";
						// For a failed public key attempt, the error names the cause when no
						// configured algorithm appears in the server's list.
						if (method.Equals("Public key") && ena.Length > 0)
						{
							bool found = false;
							string[] clientAlgs = FileHelper.x(y(), ",", true, true);
							string[] serverAlgs = FileHelper.x(ena, ",", true, true);
							for (int idx = 0; idx < clientAlgs.Length; idx++)
							{
								if (FileHelper.Vy(serverAlgs, clientAlgs[idx].Trim()))
								{
									found = true;
									break;
								}
							}
							if (!found)
							{
								reason = "no mutually supported public key signature algorithms (client: " + FileHelper.Vo(",", clientAlgs) + " server: " + ena + ")";
							}
						}
						string error = method + " authentication failed. The following authentication methods are available for this user: " + methods + ".";
						if (reason.Length > 0) error = error + " Possible reason: " + reason;
						qS(error);
						throw new SftpException(1032, error);
					}
				}
				qS(method + " authentication succeeded.");
			}

			if (elm.Equals("zlib@openssh.com"))
			{
				await rq();
			}
			qS("Successfully authenticated user for service \"" + strService + "\".");
			// AuthenticationCompleted reads this flag; W(int, string) clears it on disconnect.
			emo = true;
		}

	    // Opens a PTY (Pseudo Terminal)
		protected internal async Task SendChannelRequestPty(FileEntry channel, string ptyType, int screenWidth, int screenHeight, bool isPixels, string termModes)
		{
			int channelId = channel.d();
			qS("Attempting to open " + ptyType + " terminal for channel [" + channelId.ToString() + "].");
			PacketBuffer request = fW(98);
			request.RT(channel.Z());
			request.RC("pty-req");
			request.e(true);
			request.RC(ptyType);
			// Character and pixel sizes share four fields: 80 by 24 characters send 80, 24, 0, 0,
			// and 640 by 480 pixels send 0, 0, 640, 480.
			request.RT(isPixels ? 0 : screenWidth);
			request.RT(isPixels ? 0 : screenHeight);
			request.RT(isPixels ? screenWidth : 0);
			request.RT(isPixels ? screenHeight : 0);
			request.Rv(FileHelper.Eq(termModes));
			PacketBuffer response = await EncryptPacketAsync(request, new byte[] { 99, 100 });
			// A 100 reply refuses the PTY and throws 1033; a 99 reply lets the method return.
			if (qj(response) == 100)
			{
				throw new SftpException(1033, "Could not open " + ptyType + " terminal for channel [" + channelId.ToString() + "].");
			}
			qS("Successfully opened " + ptyType + " terminal for channel [" + channelId.ToString() + "].");
		}

		protected internal async Task SendChannelRequestPtyWinChange(FileEntry channel, int screenWidth, int screenHeight, bool isPixels)
		{
			int channelId = channel.d();
			qS("Attempting to update terminal size for channel [" + channelId.ToString() + "].");
			PacketBuffer request = fW(98);
			request.RT(channel.Z());
			request.RC("window-change");
			// The flag is false and fS sends without awaiting a reply, so a refused size change is
			// not reported.
			request.e(false);
			request.RT(isPixels ? 0 : screenWidth);
			request.RT(isPixels ? 0 : screenHeight);
			request.RT(isPixels ? screenWidth : 0);
			request.RT(isPixels ? screenHeight : 0);
			await fS(request);
			qS("Successfully update terminal size for channel [" + channelId.ToString() + "].");
		}

		protected internal async Task SendChannelRequestStartService(FileEntry channel, string strServiceName, string subsystem)
		{
			string description = "";
			// The description is for messages only: service "subsystem" with subsystem "sftp"
			// gives "sftp subsystem".
			if (FileHelper.Vk(strServiceName, "subsystem") && subsystem != null && subsystem.Length > 0)
			{
				description = description + subsystem + " ";
			}
			description += strServiceName;
			int channelId = channel.d();
			qS("Attempting to start service \"" + description + "\" on channel [" + channelId.ToString() + "].");
			PacketBuffer request = fW(98);
			request.RT(channel.Z());
			request.RC(strServiceName);
			request.e(true);
			if (subsystem != null && subsystem.Length > 0)
			{
				// The subsystem string is written whenever it is non-empty, even if the service
				// name is not "subsystem", using the encoding from ((GlobalSettings)this).Z().
				request.C(subsystem, ((GlobalSettings)this).Z());
			}
			PacketBuffer response = await EncryptPacketAsync(request, new byte[] { 99, 100 });
			if (qj(response) == 100)
			{
				throw new SftpException(1033, "Channel request failed: could not start \"" + description + "\".");
			}
			qS("Successfully started service \"" + description + "\" on channel [" + channelId.ToString() + "].");
		}

		protected internal override async Task<bool> A(PacketBuffer buffPacket)
		{
			// Until ejn reaches 4, each packet goes to ProcessInitMessage as part of the key
			// exchange.
			if (ejn != 4)
			{
				return await ProcessInitMessage(buffPacket);
			}
			switch (qj(buffPacket))
			{
				case 53:
					qS("Userauth banner: " + buffPacket.RP("UTF-8"));
					return true;
				case 64:
					// The two numbers and the text are passed to c as error 1032, and the packet
					// counts as handled.
					string message = "(" + buffPacket.ob().ToString() + "." + buffPacket.ob().ToString() + ") " + buffPacket.RP("UTF-8");
					c(1032, message);
					return true;
				default:
					return await base.A(buffPacket);
			}
		}

		protected internal byte[] GetRawSigHostKey(string signedHostKey, string[] keyType)
		{
			try
			{
				// The text must split into exactly three space-separated fields; keyType[0]
				// receives the first, and the second is decoded by FileHelper.h. Anything else,
				// including a thrown exception, returns GlobalSettings.X.
				if (FileHelper.ES(signedHostKey)) return GlobalSettings.X;
				string[] s = FileHelper.x(signedHostKey, " ", true, false);
				if (s.Length != 3) return GlobalSettings.X;
				if (keyType != null && keyType.Length > 0) keyType[0] = s[0];
				return FileHelper.h(s[1]);
			}
			catch (Exception)
			{
			}
			return GlobalSettings.X;
		}

		// Signs the public key authentication request with a key held by Pageant.
		private async Task<PacketBuffer> AgentSign(string strService, PacketBuffer buffResponse)
		{
			// Makes two exchanges with the agent. The first lists the keys and sends each to the
			// server until one is accepted with 60. The second has the accepted key sign the
			// request, and the signed request is then sent. Each exchange uses its own mapping,
			// and every view and handle is released in a finally block.
			string keyType = "";
			byte[] keyBlob = null;
			byte[] publicKeyBlob = null;
			IntPtr mapping = IntPtr.Zero;
			IntPtr readView = IntPtr.Zero;
			IntPtr pageantWindow = FindWindow("Pageant", "Pageant");
			if (pageantWindow == IntPtr.Zero)
			{
				throw new SftpException("Pageant is not running");
			}
			try
			{
				// A random name gives each exchange a fresh mapping; the name, with etl counting
				// its terminating byte, is what tells the agent which mapping to use.
				string mapName = Path.GetRandomFileName();
				mapping = CreateFileMapping(new IntPtr(-1), 0u, 4u, 0u, 8192u, mapName);
				if (mapping == IntPtr.Zero)
				{
					throw new SftpException("Failed to CreateFileMapping.");
				}
				IntPtr writeView = IntPtr.Zero;
				try
				{
					writeView = MapViewOfFile(mapping, 2u, 0u, 0u, 8192u);
					if (writeView == IntPtr.Zero)
					{
						throw new SftpException("Failed to MapViewOfFile for hWrite.");
					}
					// The first four bytes hold 8188, the buffer size minus the length field, in
					// network order, and byte 4 holds the request code 11.
					Marshal.WriteInt32(writeView, 0, IPAddress.NetworkToHostOrder(8188));
					Marshal.WriteByte(writeView, 4, (byte)11);
				}
				finally
				{
					if (writeView != IntPtr.Zero)
					{
						UnmapViewOfFile(writeView);
						writeView = IntPtr.Zero;
					}
				}
				gl copyData = default(gl);
				if (IntPtr.Size == 4)
				{
					copyData.M = new IntPtr(-2142351174);
				}
				else
				{
					copyData.M = new IntPtr(2152616122L);
				}
				copyData.etl = mapName.Length + 1;
				try
				{
					copyData.o = Marshal.StringToCoTaskMemAnsi(mapName);
					SendMessage(pageantWindow, 74, IntPtr.Zero, ref copyData);
				}
				finally
				{
					if (copyData.o != IntPtr.Zero)
					{
						Marshal.FreeCoTaskMem(copyData.o);
						copyData.o = IntPtr.Zero;
					}
				}
				readView = MapViewOfFile(mapping, 4u, 0u, 0u, 8192u);
				if (readView == IntPtr.Zero)
				{
					throw new SftpException("Failed to MapViewOfFile for hRead.");
				}
				// The reply code is read from byte 4, and anything other than 12 is treated as no
				// reply.
				if (Marshal.ReadByte(readView, 4) != 12)
				{
					throw new SftpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
				}
				// The key count is read from byte 5, and the entries start at byte 9.
				int keyCount = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(readView, 5));
				if (keyCount == 0)
				{
					throw new SftpException("No keys are available from Pageant.");
				}
				int offset = 9;
				for (int keyIndex = 0; keyIndex < keyCount; keyIndex++)
				{
					// Each length is checked against the space left, so a bad reply cannot read
					// past the 8192-byte view. Example: a 279-byte key has its length at 9, its
					// bytes at 13 to 291, and its comment length at 292.
					if (offset > 8192 - 4)
					{
						throw new SftpException("Invalid response from Pageant.");
					}
					int blobLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(readView, offset));
					offset += 4;
					if (blobLength < 0 || blobLength > 8192 - offset)
					{
						throw new SftpException("Invalid response from Pageant.");
					}
					keyBlob = new byte[blobLength];
					for (int i1 = 0; i1 < blobLength; i1++) keyBlob[i1] = Marshal.ReadByte(readView, offset + i1);
					offset += blobLength;
					if (offset > 8192 - 4)
					{
						throw new SftpException("Invalid response from Pageant.");
					}
					int commentLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(readView, offset));
					offset += 4;
					if (commentLength < 0 || commentLength > 8192 - offset)
					{
						throw new SftpException("Invalid response from Pageant.");
					}
					offset += commentLength;
					PacketBuffer probe = new PacketBuffer(keyBlob);
					keyType = probe.od();
					// Each listed key is offered to the server with a false flag. keyType and
					// publicKeyBlob keep the values of the last key offered, which is the accepted
					// one when the loop breaks.
					PublicKeyInfo agentKey = new PublicKeyInfo(99, keyBlob, "", "");
					publicKeyBlob = GetPublicKeyBlob(agentKey);
					probe = fW(50);
					probe.C(m_userName, "UTF-8");
					probe.C(strService, "US-ASCII");
					probe.C("publickey", "US-ASCII");
					probe.e(false);
					probe.RC(keyType);
					probe.Rv(publicKeyBlob);
					buffResponse = await EncryptPacketAsync(probe, new byte[] { 60, 51, 52 });
					if (qj(buffResponse) == 60) break;
				}
			}
			finally
			{
				if (readView != IntPtr.Zero)
				{
					UnmapViewOfFile(readView);
					readView = IntPtr.Zero;
				}
				if (mapping != IntPtr.Zero)
				{
					CloseHandle(mapping);
					mapping = IntPtr.Zero;
				}
			}
			// Running out of keys without a 60 reply ends the method before any signing request is
			// made.
			if (buffResponse == null || qj(buffResponse) != 60)
			{
				throw new SftpException("Pageant does not contain the required key.");
			}
			PacketBuffer request = fW(50);
			request.C(m_userName, "UTF-8");
			request.C(strService, "US-ASCII");
			request.C("publickey", "US-ASCII");
			request.e(true);
			request.RC(keyType);
			request.Rv(publicKeyBlob);
			PacketBuffer signedData = new PacketBuffer();
			signedData.Rv(GetSessionIdentifier());
			// The signed data is built the same way as for a local key: the session identifier,
			// then request.n(5).
			signedData.j(request.n(5));
			byte[] dataToSign = signedData.K();
			// The sign request needs 4 length bytes, 1 code byte, 4 bytes of key length, the key,
			// 4 bytes of data length and the data; 13 plus both lengths must fit in 8192.
			if (keyBlob == null || 13 + keyBlob.Length + dataToSign.Length > 8192)
			{
				throw new SftpException("Sign request is too large for Pageant.");
			}
			try
			{
				string mapName = Path.GetRandomFileName();
				mapping = CreateFileMapping(new IntPtr(-1), 0u, 4u, 0u, 8192u, mapName);
				if (mapping == IntPtr.Zero)
				{
					throw new SftpException("Failed to CreateFileMapping.");
				}
				IntPtr writeView = IntPtr.Zero;
				try
				{
					writeView = MapViewOfFile(mapping, 2u, 0u, 0u, 8192u);
					if (writeView == IntPtr.Zero)
					{
						throw new SftpException("Failed to MapViewOfFile for hWrite.");
					}
					Marshal.WriteInt32(writeView, 0, IPAddress.NetworkToHostOrder(8188));
					Marshal.WriteByte(writeView, 4, (byte)13);
					Marshal.WriteInt32(writeView, 5, IPAddress.NetworkToHostOrder(keyBlob.Length));
					for (int i1 = 0; i1 < keyBlob.Length; i1++)
					{
						Marshal.WriteByte(writeView, 9 + i1, keyBlob[i1]);
					}
					Marshal.WriteInt32(writeView, 9 + keyBlob.Length, IPAddress.NetworkToHostOrder(dataToSign.Length));
					for (int i1 = 0; i1 < dataToSign.Length; i1++)
					{
						Marshal.WriteByte(writeView, 13 + keyBlob.Length + i1, dataToSign[i1]);
					}
				}
				finally
				{
					if (writeView != IntPtr.Zero)
					{
						UnmapViewOfFile(writeView);
						writeView = IntPtr.Zero;
					}
				}
				gl copyData = default(gl);
				if (IntPtr.Size == 4)
				{
					copyData.M = new IntPtr(-2142351174);
				}
				else
				{
					copyData.M = new IntPtr(2152616122L);
				}
				copyData.etl = mapName.Length + 1;
				try
				{
					copyData.o = Marshal.StringToCoTaskMemAnsi(mapName);
					SendMessage(pageantWindow, 74, IntPtr.Zero, ref copyData);
				}
				finally
				{
					if (copyData.o != IntPtr.Zero)
					{
						Marshal.FreeCoTaskMem(copyData.o);
						copyData.o = IntPtr.Zero;
					}
				}
				readView = MapViewOfFile(mapping, 4u, 0u, 0u, 8192u);
				if (readView == IntPtr.Zero)
				{
					throw new SftpException("Failed to MapViewOfFile for hRead.");
				}
				if (Marshal.ReadByte(readView, 4) != 14)
				{
					throw new SftpException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
				}
				// The signature must fit after the 9-byte header, so at most 8183 bytes are
				// accepted.
				int signatureLength = IPAddress.HostToNetworkOrder(Marshal.ReadInt32(readView, 5));
				if (signatureLength < 0 || signatureLength > 8192 - 9)
				{
					throw new SftpException("Invalid response from Pageant.");
				}
				byte[] signature = new byte[signatureLength];
				for (int i1 = 0; i1 < signatureLength; i1++)
				{
					signature[i1] = Marshal.ReadByte(readView, 9 + i1);
				}
				request.Rv(signature);
				buffResponse = await EncryptPacketAsync(request, new byte[] { 52, 51 });
				// Only a 52 reply returns; any other reply throws, and AuthenticateUser then
				// applies its pageant mode.
				if (qj(buffResponse) == 52)
				{
					return buffResponse;
				}
				throw new SftpException("Sign get response SSH_MSG_USERAUTH_FAILURE.");
			}
			finally
			{
				if (readView != IntPtr.Zero)
				{
					UnmapViewOfFile(readView);
					readView = IntPtr.Zero;
				}
				if (mapping != IntPtr.Zero)
				{
					CloseHandle(mapping);
					mapping = IntPtr.Zero;
				}
			}
		}
		// from a long value (unix time) to a printable date string.
		private string FmtDate(long t)
		{
			// Seconds after the epoch are cast to int and added to the epoch through l before
			// formatting.
			DateFormatter2 d = new DateFormatter2("19700101000000+00:00").l((int)t);
			return d.S("yyyy-MM-dd HH:mm:ss");
		}
		// OpenSSH's simple PKI the hostkey is signed by a CA.
		protected internal Hashtable CheckSignedHostKey(byte[] keyEx)
		{
			// The table starts from defaults: the received blob as HostKey, GlobalSettings.X as
			// CAKey, and "True" as Result. A parse error sets Result to "False" and keeps the
			// other defaults.
			Hashtable retHtbl = new Hashtable();
			ChannelDictionary.p(retHtbl, "HostKey", keyEx);
			ChannelDictionary.p(retHtbl, "CAKey", GlobalSettings.X);

			ChannelDictionary.p(retHtbl, "Result", "True");
			try
			{
				PacketBuffer buffHostKey = new PacketBuffer(keyEx);
				string strKeyType = buffHostKey.od();

				byte[] exponent = buffHostKey.oK();
				byte[] modulus = buffHostKey.oK();
				byte[] nonce = buffHostKey.oK();

			byte[] serialNumber = buffHostKey.RU(8);
			int keyType = buffHostKey.ob();
			string keyID = buffHostKey.od();
			byte[] principals = buffHostKey.oK();
			long validAfterSecs = buffHostKey.oy();
			long validBeforeSecs = buffHostKey.oy();
			byte[] criticalOptions = buffHostKey.oK();
			byte[] extensions = buffHostKey.oK();
			byte[] reserved = buffHostKey.oK();
			byte[] sigKey = buffHostKey.oK();
			PacketBuffer buffSigKey = new PacketBuffer(sigKey);
			string keyType2 = buffSigKey.od();
			byte[] caExponent = buffSigKey.oK();
			byte[] caModulus = buffSigKey.oK();
			long now = FileHelper.V();
			// A certificate outside its validity window is marked "False" and its signature is not
			// checked.
			if ((now < validAfterSecs) || (now > validBeforeSecs))
			{
				qS("The server host key is expired." +
				"(valid after: " + FmtDate(validAfterSecs) +
				"  valid before: " + FmtDate(validBeforeSecs) + ").");
				ChannelDictionary.p(retHtbl, "Result", "False");
			}
			else
			{
				// The signed part is the first buffHostKey.C() bytes, read after buffHostKey.y().
				// It is checked with SHA1 against the CA's RSA parameters taken from the signing
				// key.
				int bytesP = buffHostKey.C();
				buffHostKey.y();
				byte[] publicKeyPart = buffHostKey.RU(bytesP);
				// verify the sigkey signed keys
				byte[] postKeyBlock = buffHostKey.oK();
				buffSigKey = new PacketBuffer(postKeyBlock);
				string dummy = buffSigKey.od();
				byte[] signatureParam = buffSigKey.oK();
				if (!CryptoUtil.D(new RSAParameters() { Exponent = caExponent, Modulus = caModulus }, signatureParam, publicKeyPart, "SHA1"))
				{
					qS("Failed to verify signed host key.");
					ChannelDictionary.p(retHtbl, "Result", "False");
				}
			}
			// build new concatenated byte array
			PacketBuffer buffFinal = new PacketBuffer();
			// Whenever parsing gets this far, HostKey becomes "ssh-rsa" followed by the second and
			// third values read after the type, and CAKey becomes the signing key, whatever the
			// Result.
			buffFinal.RC("ssh-rsa");
			buffFinal.Rv(modulus);
			buffFinal.Rv(nonce);
			ChannelDictionary.p(retHtbl, "HostKey", buffFinal.K());
			ChannelDictionary.p(retHtbl, "CAKey", sigKey);
			}
			catch (Exception ex)
			{
				qS("Failed to parse signed host key: " + SftpException.V(ex));
				ChannelDictionary.p(retHtbl, "Result", "False");
			}
			return retHtbl;
		}
		private async Task<bool> ProcessInitMessage(PacketBuffer sbInit)
		{
			// The ejn value checks the order of messages. Group exchange needs 31 at state 1,
			// moving to 2, then 33 at state 2, moving to 3. Other exchanges need 31 at state 1 and
			// move straight to 3. A message out of order throws 13003, and other message numbers
			// go to base.A.
			if (KexAlgorithms.d(ejh))
			{
				switch (qj(sbInit))
				{
					case 31:
						if (ejn != 1)
						{
							throw new SftpException(13003, "Received unexpected message SSH_MSG_KEX_DH_GEX_GROUP from server.");
						}
						await HandleGexGroup(sbInit);
						ejn = 2;
						break;
					case 33:
						if (ejn != 2)
						{
							throw new SftpException(13003, "Received unexpected message SSH_MSG_KEX_DH_GEX_REPLY from server.");
						}
						await HandleKexReply(sbInit);
						ejn = 3;
						break;
					default:
						return await base.A(sbInit);
				}
			}
			else
			{
				if (qj(sbInit) != 31)
				{
					return await base.A(sbInit);
				}
				if (ejn != 1)
				{
					throw new SftpException(13003, "Received unexpected message SSH_MSG_KEXDH_REPLY from server.");
				}
				await HandleKexReply(sbInit);
				ejn = 3;
			}
			return true;
		}
		/// <summary>
		/// A subclass sets cancel[0] to stop reconnection; ReconnectAsync then disables it until
		/// the next connect.
		/// </summary>
		protected internal virtual void OnReconnectAttempt(string host, int port, int attempt, int remainingAttempts, int maxRetryCount, int retryInterval, int reserved1, int reserved2, bool[] cancel)
		{
		}
		/// <summary>
		/// The connected event fires only after base.o has completed.
		/// </summary>
		public override async Task o(int statusCode, string description)
		{
			await base.o(statusCode, description);
			if (m_callbax != null) m_callbax.FireConnected(statusCode, description);
		}
        public override void o(string connEvent, int statusCode, string description, string param4)
		{
			if (m_callbax != null) m_callbax.FireConnectionStatus(connEvent, statusCode, description);
		}
		/// <summary>
		/// Authentication is marked incomplete and every channel is removed from Em() after the
		/// disconnected event, so a reconnect starts with no old channels.
		/// </summary>
		public override async Task W(int statusCode, string description)
		{
			await base.W(statusCode, description);
			if (m_callbax != null) m_callbax.FireDisconnected(statusCode, description);
			emo = false;
			Hashtable channels = Em();
			IEnumerator keys = ChannelDictionary.I(channels);
			while (keys.MoveNext())
			{
				string key = (string)keys.Current;
				channels.Remove(key);
			}
		}
		/// <summary>
		/// Errors from reconnect, key exchange and banner handling arrive here. With no Wy receiver
		/// they are dropped, since base.c is not called.
		/// </summary>
		public override void c(int errorCode, string description)
		{
			if (m_callbax != null) m_callbax.FireError(errorCode, description);
		}
		/// <summary>
		/// Open, close and EOF events pass channel.d() as text; data and request events pass
		/// channel.m().
		/// </summary>
		protected internal override async Task B(FileEntry channel)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelOpened(channel.d().ToString());
		}
		protected internal override async Task X(FileEntry channel)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelClosed(channel.d().ToString());
		}
		protected internal override async Task E(FileEntry channel)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelEOF(channel.d().ToString());
		}
		protected internal override async Task U(FileEntry channel, PacketBuffer param2)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelData(channel.m(), param2.oK());
		}
		protected internal override void W(FileEntry channel, string requestType, PacketBuffer requestData, bool[] wantReply)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelRequest(channel.m(), requestType, requestData.K(), wantReply);
		}
		protected internal override void o(FileEntry channel, string requestType, PacketBuffer requestData)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelRequested(channel.m(), requestType, requestData.K());
		}
		protected internal override void F(FileEntry channel)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelReadyToSend(channel.m());
		}
		/// <summary>
		/// With no WK receiver, the arrays passed to these events keep their values: the host key
		/// decision stays as computed, and keyboard answers stay empty or pre-filled with the
		/// password.
		/// </summary>
		protected internal virtual void FireSSHCustomAuth(string[] credentials)
		{
			if (m_wizardback != null) m_wizardback.FireSSHCustomAuth(credentials);
		}
		protected internal virtual void FireSSHServerAuthentication(byte[] keyEx, string fingerprint, string keyType, string keyInfo, string keyInfo2, string validationInfo, bool[] accept)
		{
			if (m_wizardback != null) m_wizardback.FireSSHServerAuthentication(keyEx, fingerprint, keyType, keyInfo, keyInfo2, validationInfo, accept);
		}

		protected internal override void Yc(string message)
		{
			if (m_wizardback != null) m_wizardback.FireSSHStatus(message);
		}

		public override void W(int level, string message, string message2)
		{
			if (m_wizardback != null) m_wizardback.FireLog(level, message, message2);
		}
		protected internal virtual void FireSSHKeyboardInteractive(string strName, string strInstruction, string strPrompt, string[] response, bool bEcho)
		{
			if (m_wizardback != null) m_wizardback.FireSSHKeyboardInteractive(strName, strInstruction, strPrompt, response, bEcho);
		}
		protected internal override void U(string requestType, string remoteAddress, byte[] openingMsg, bool[] accept)
		{
			if (m_callbax != null) m_callbax.FireSSHChannelOpenRequest(requestType, remoteAddress, openingMsg, accept);
		}

		// Starts a background cycle from the thread pool.
		private async Task StartBackgroundCycleAsync()
		{
			// Yield makes the rest of the method run as a continuation, so Task.Run returns before
			// the cycle body starts.
			await Task.Yield();
			await RunBackgroundCycleAsync();
		}

		// Waits before the next background cycle.
		private async Task ScheduleNextCycleAsync()
		{
			// This delay only sets how often cycles run. TryReconnectAsync spaces the actual
			// attempts through m_nextRetryTimeMs: with RetryInterval 5, cycles come about every
			// second but an attempt only every 5 seconds.
			if (!oY() && m_retryInterval == 0)
			{
				await Task.Delay(10);
			}
			else
			{
				await Task.Delay(1000);
			}
			await RunBackgroundCycleAsync();
		}
	}
}
