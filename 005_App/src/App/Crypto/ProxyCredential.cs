using System;
using System.Globalization;
namespace App.Crypto {
	// Proxy settings with credentials and authentication scheme.
	internal class ProxyCredential : AsymmetricKeyBase {
		public const int BasicScheme = 0;
		public const int DigestScheme = 1;
		public const int ProprietaryScheme = 2;
		public const int NoneScheme = 3;
		public const int NtlmScheme = 4;
		public const int NegotiateScheme = 5;
		public const int AutomaticScheme = 6;
		public const string BasicLabel = "Basic";
		public const string DigestLabel = "Digest";
		public const string ProprietaryLabel = "Proprietary";
		public const string NoneLabel = "None";
		public const string NtlmLabel = "NTLM";
		public const string NegotiateLabel = "Negotiate";
		public const string AutomaticLabel = "Automatic";
		private int mode;
		private int authType;
		private bool autoDetect;
		public string AuthorizationHeader = "";
		private string userName = "";
		private int port = 80;
		private string host = "";
		private string password = "";
		private string domain = "";
		private bool preAuthenticate = true;
		public ProxyCredential() {
		}
		public ProxyCredential(string host, int port) : this(host,port,"","") {
		}
		public ProxyCredential(string host, int port, string password, string userName) : this(host,port,password,userName,0,false) {
		}
		/// <summary>
		/// SetPassword runs after SetUserName, so the final header rebuild sees both credentials.
		/// </summary>
		public ProxyCredential(string host, int port, string password, string userName, int mode, bool autoDetect) {
			SetHost(host);
			SetUserName(userName);
			SetPort(port);
			SetMode(mode);
			SetPassword(password);
			SetAutoDetect(autoDetect);
		}
		public string GetAuthTypeName() {
			return AuthTypeToName(authType);
		}
		public int GetAuthType() {
			return authType;
		}
		public string GetAuthorizationHeader() {
			return AuthorizationHeader;
		}
		public string GetUserName() {
			return userName;
		}
		public int GetPort() {
			return port;
		}
		public string GetHost() {
			return host;
		}
		public int GetMode() {
			return mode;
		}
		public int ResolveMode(bool useDefault) {
			// Mode 0 is reported as 3 only when the caller asks for the default.
			if (mode == 0 & useDefault) {
				return 3;
			}
			return mode;
		}
		public string GetPassword() {
			return password;
		}
		public bool UsesAutoDetect() {
			return autoDetect;
		}
		// changing the scheme clears the header; the None scheme also clears the credentials.
		public void SetAuthType(int value) {
			if (authType != value) {
				AuthorizationHeader = "";
				// Switching to the None scheme also drops the user name and password.
				if (value == 3) {
					password = userName = "";
				}
			}
			authType = value;
		}
		public void SetAuthorizationHeader(string value) {
			AuthorizationHeader = (value == null) ? "" : value;
			// A header set directly switches to scheme 2. UpdateAuthorizationHeader only rebuilds
			// the header for scheme 0, so a later credential change leaves this header in place.
			authType = 2;
		}
		public void SetUserName(string value) {
			userName = ByteArrayHelper.EmptyIfNull(value);
			UpdateAuthorizationHeader();
		}
		public void SetPort(int value) {
			port = value;
		}
		public void SetHost(string value) {
			host = (value != null) ? value : "";
		}
		public void SetMode(int value) {
			mode = value;
		}
		public void SetPassword(string value) {
			password = ByteArrayHelper.EmptyIfNull(value);
			UpdateAuthorizationHeader();
		}
		public void SetPreAuthenticate(bool value) {
			preAuthenticate = value;
		}
		public bool GetPreAuthenticate() {
			return preAuthenticate;
		}
		public void SetDomain(string value) {
			domain = value;
		}
		public string GetDomain() {
			return domain;
		}
		// automatic proxy detection is not available on this platform.
		public void SetAutoDetect(bool value) {
			// Only false is accepted. Passing true throws error 702.
			if (value)
				throw new EngineException(702,"Automatic proxy detection functionality is not available in " + Platform.GetRuntimeName()  + ".");

			autoDetect = value;
		}
		// converts an authentication scheme to its name.
		public static string AuthTypeToName(int value) {
			switch (value) {
				case 0: return BasicLabel; 
				case 1: return DigestLabel; 
				case 2: return ProprietaryLabel; 
				case 3: return NoneLabel; 
				case 4: return NtlmLabel; 
				case 5: return NegotiateLabel; 
				case 6: return AutomaticLabel; 
			}
			return "";
		}
		public static bool IsSupported(bool value) {
			return false;
		}
		public static string DefaultName(bool value) {
			return "";
		}
		public static bool MatchesProxyRule(string bypassList, int port, string scheme) {
			return false;
		}
		// checks a scheme, port or host against a semicolon separated bypass list that may hold wildcards.
		public static bool IsBypassed(string bypassList, string host, int port, string scheme) {
			try {
				// A null, empty or whitespace-only list never bypasses anything.
				if (bypassList == null || bypassList.Trim().Length == 0) {
					return false;
				}
				string[] entries = bypassList.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < entries.Length; ++i) {
					// Entries are lowercased with the invariant culture, so all comparisons below
					// are case-insensitive.
					entries[i] = entries[i].Trim().ToLower(CultureInfo.InvariantCulture);
				}
				if (entries.Length == 0) {
					return false;
				}
				if (scheme != null && scheme.Trim().Length > 0) {
					scheme = scheme.Trim().ToLower(CultureInfo.InvariantCulture);
					if (!scheme.EndsWith("://", StringComparison.Ordinal)) {
						scheme += "://";
					}
					for (int i = 0; i < entries.Length; ++i) {
						if (entries[i].Equals(scheme)) {
							return true;
						}
					}
				}
				if (port > 0) {
					for (int i = 0; i < entries.Length; ++i) {
						// The port is compared as decimal text, so port 8080 matches the entry
						// "8080".
						if (entries[i].Equals((port).ToString()??"")) {
							return true;
						}
					}
				}
				if (host != null && host.Trim().Length > 0) {
					host = host.Trim().ToLower(CultureInfo.InvariantCulture);
					for (int i = 0; i < entries.Length; ++i) {
						if (entries[i].ToLower(CultureInfo.InvariantCulture).Equals(host)) {
							return true;
						}
						if (entries[i].Contains("*")) {
							bool matched = false;
							string rest = host;
							string pattern = entries[i];
							// Each pass consumes part of the host and pattern. The loop ends when
							// either string runs out, so matched stays false unless a branch below
							// sets it.
							while (rest.Length > 0 && pattern.Length > 0) {
								// A lone remaining "*" accepts whatever is left of the host, e.g.
								// "*.example.com" against "a.example.com" ends here after the
								// literal part.
								if (pattern == "*") {
									matched = true;
									break;
								}
								if (pattern[0] == '*') {
									for (; pattern.Length > 0 && pattern[0] == '*'; pattern = ByteArrayHelper.SubstringFrom(pattern,1)) {
									}
									// Trailing stars match any remaining host text.
									if (pattern.Length == 0) {
										matched = true;
										break;
									}
									// Only the literal text up to the next star is searched for.
									// The first occurrence in the host is used and later
									// occurrences are not tried.
									int nextStar = pattern.IndexOf("*", StringComparison.Ordinal);
									string segment = (nextStar < 0) ? pattern : ByteArrayHelper.SubstringRange(pattern,0,nextStar);
									int found = rest.IndexOf(segment, StringComparison.Ordinal);
									if (found < 0) {
										break;
									}
									rest = ByteArrayHelper.SubstringFrom(rest,found);
								}
								else {
									int star = pattern.IndexOf("*", StringComparison.Ordinal);
									// With no star left, the rest of the pattern must equal the
									// rest of the host exactly, so "a*b" does not match "axbc".
									if (star < 0) {
										matched = pattern.Equals(rest);
										break;
									}
									// Text before the first star must match the start of the host
									// literally.
									if (!ByteArrayHelper.SubstringRange(rest,0,star).Equals(ByteArrayHelper.SubstringRange(pattern,0,star))) {
										break;
									}
									rest = ByteArrayHelper.SubstringFrom(rest,star);
									pattern = ByteArrayHelper.SubstringFrom(pattern,star);
								}
							}
							if (matched) {
								return true;
							}
						}
					}
				}
				return false;
			}
			catch (Exception) {
				return false;
			}
		}
		// clears the header when a credential is missing and builds the Basic header for the Basic scheme.
		private void UpdateAuthorizationHeader() {
			if (password.Length == 0 || userName.Length == 0) {
				AuthorizationHeader = "";
			}
			// Only the Basic scheme (0) builds a header. For other schemes, the header is left as
			// it was or cleared above.
			switch (authType) {
				case 0: break;
				default: return;
			}
			AuthorizationHeader = "Basic " + ByteArrayHelper.EncodeText(1,userName + ":" + password);
		}
		// creates a copy of this instance.
		public override Object Clone() {
			// This is a shallow copy, so the clone shares its field references with this instance.
			return MemberwiseClone();
		}
	}
}
