/*
 * Runs the Diffie-Hellman and ECDH side of an SSH key exchange and turns its result into the
 * per-direction ciphers, MACs and compressors for a packet stream. The expected order is:
 * SelectDhGroup picks the group, hash and private exponent; the public values and the shared
 * secret are filled in; then ComputeExchangeHash or GetExchangeHash builds the exchange hash.
 * DeriveKeys then cuts IVs and keys from it with DeriveKey, and ConfigureOutbound and
 * ConfigureInbound build transforms from those keys through CreateCipher. The counter fields set
 * there feed TransformCtr. The first exchange hash also becomes the session identifier and is
 * never replaced.
 */
using System;
using System.Security.Cryptography;

namespace SftpClient
{
	internal abstract partial class KeyExchangeAlgorithm : ProtocolBase
	{

		/// <summary>
		/// Stores the encoded server host key exactly as given; it is hashed as a blob into the
		/// exchange hash, so it must be set before the hash is computed.
		/// </summary>
		public void SetHostKeyBlob(byte[] value)
		{
			this.hostKeyBlob = value;
		}

		public BigNumber GetPublicValueE()
		{
			return this.publicValueE;
		}

		public BigNumber GetPublicValueF()
		{
			return this.publicValueF;
		}

		/// <summary>
		/// Parses the hex text as a base-16 number and goes through SetPrivateExponent, so the
		/// public value is recomputed at once.
		/// </summary>
		public void SetPrivateExponentHex(string value)
		{
			SetPrivateExponent(new BigNumber(value, 16));
		}

		/// <summary>
		/// Gives the empty string while no exponent has been set, instead of throwing.
		/// </summary>
		public string GetPrivateExponentHex()
		{
			return this.privateExponent != null ? this.privateExponent.ToString(16) : "";
		}

		/// <summary>
		/// Picks the prime, generator 2 and exchange-hash algorithm for the negotiated algorithm
		/// name, then draws a fresh random private exponent sized to the group. If the name matches
		/// no branch, dhPrime and dhGenerator keep their old values, bits stays 0 and the exponent
		/// is built from zero random bytes.
		/// </summary>
		public void SelectDhGroup()
		{
			int bits = 0;
			try
			{
				if (this.kexAlgorithm.Equals(KexAlgorithms.DhGroup1Sha1))
				{
					this.dhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF", 16);
					this.dhGenerator = new BigNumber("2", 10);
					bits = 1024;
					this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA1");
				}
				else if (this.kexAlgorithm.Equals(KexAlgorithms.DhGroup14Sha1))
				{
					this.dhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
					this.dhGenerator = new BigNumber("2", 10);
					bits = 2048;
					this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA1");
				}
				else if (this.kexAlgorithm.Equals(KexAlgorithms.DhGroup14Sha256))
				{
					this.dhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
					this.dhGenerator = new BigNumber("2", 10);
					bits = 2048;
					this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA256");
				}
				else if (this.kexAlgorithm.Equals(KexAlgorithms.DhGroup16Sha512))
				{
					this.dhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C934063199FFFFFFFFFFFFFFFF", 16);
					this.dhGenerator = new BigNumber("2", 10);
					bits = 4096;
					this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA512");
				}
				else if (this.kexAlgorithm.Equals(KexAlgorithms.DhGroup18Sha512))
				{
					this.dhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C93402849236C3FAB4D27C7026C1D4DCB2602646DEC9751E763DBA37BDF8FF9406AD9E530EE5DB382F413001AEB06A53ED9027D831179727B0865A8918DA3EDBEBCF9B14ED44CE6CBACED4BB1BDB7F1447E6CC254B332051512BD7AF426FB8F401378CD2BF5983CA01C64B92ECF032EA15D1721D03F482D7CE6E74FEF6D55E702F46980C82B5A84031900B1C9E59E7C97FBEC7E8F323A97A7E36CC88BE0F1D45B7FF585AC54BD407B22B4154AACC8F6D7EBF48E1D814CC5ED20F8037E0A79715EEF29BE32806A1D58BB7C5DA76F550AA3D8A1FBFF0EB19CCB1A313D55CDA56C9EC2EF29632387FE8D76E3C0468043E8F663F4860EE12BF2D5B0B7474D6E694F91E6DBE115974A3926F12FEE5E438777CB6A932DF8CD8BEC4D073B931BA3BC832B68D9DD300741FA7BF8AFC47ED2576F6936BA424663AAB639C5AE4F5683423B4742BF1C978238F16CBE39D652DE3FDB8BEFC848AD922222E04A4037C0713EB57A81A23F0C73473FC646CEA306B4BCBC8862F8385DDFA9D4B7FA2C087E879683303ED5BDD3A062B3CF5B3A278A66D2A13F83F44F82DDF310EE074AB6A364597E899A0255DC164F31CC50846851DF9AB48195DED7EA1B1D510BD7EE74D73FAF36BC31ECFA268359046F4EB879F924009438B481C6CD7889A002ED5EE382BC9190DA6FC026E479558E4475677E9AA9E3050E2765694DFC81F56E880B96E7160C980DD98EDD3DFFFFFFFFFFFFFFFFF", 16);
					this.dhGenerator = new BigNumber("2", 10);
					bits = 8192;
					this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA512");
				}
				else if (this.kexAlgorithm.Equals(KexAlgorithms.DhGexSha1) || this.kexAlgorithm.Equals(KexAlgorithms.DhGexSha256))
				{
					// Group exchange picks the first entry in GroupSizes at or above
					// preferredGroupSize. If no entry is large enough, a preference under 1024
					// falls back to the first group and anything else to the last, so an index is
					// always chosen.
					int index = -1;
					for (int i = 0; i < KexAlgorithms.GroupSizes.Length; i++)
					{
						if (KexAlgorithms.GroupSizes[i] >= this.preferredGroupSize)
						{
							index = i;
							break;
						}
					}
					if (index < 0)
					{
						if (this.preferredGroupSize < 1024)
						{
							index = 0;
						}
						else
						{
							index = KexAlgorithms.GroupSizes.Length - 1;
						}
					}
					this.dhPrime = new BigNumber(KexAlgorithms.GroupPrimes[index], 16);
					this.dhGenerator = new BigNumber("2", 10);
					// Here the size comes from the chosen prime itself rather than a constant, so
					// the random exponent matches whatever group was picked.
					bits = this.dhPrime.BitLength();
					try
					{
						if (this.kexAlgorithm.Equals(KexAlgorithms.DhGexSha256))
						{
							this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA256");
						}
						else
						{
							this.exchangeHashAlgorithm = CryptoFactory.CreateHash("SHA1");
						}
					}
					catch (CryptographicException groupError)
					{
						string groupMessage = "Cannot set diffie-hellman group: " + SshException.FormatMessage(groupError);
						throw new SshException(1034, groupMessage);
					}
				}
			}
			catch (CryptographicException ex)
			{
				string @string = "Cannot generate X: " + SshException.FormatMessage(ex);
				throw new SshException(1006, @string);
			}
			// Runs outside the try, so a failure here is not wrapped. The exponent is bits/8
			// random bytes read as a positive number: a 2048-bit group gives 256 bytes, that is up
			// to 2048 bits.
			SetPrivateExponent(new BigNumber(1, CryptoFactory.GetRandomBytes(bits / 8)));
		}

		/// <summary>
		/// Needs dhGenerator and dhPrime already set, normally by SelectDhGroup, because it
		/// computes g^x mod p straight away and hands the result to SetPublicValue.
		/// </summary>
		public void SetPrivateExponent(BigNumber value)
		{
			this.privateExponent = value;
			SetPublicValue(this.dhGenerator.ModPow(this.privateExponent, this.dhPrime));
		}

		public void SetIsServer(bool value)
		{
			this.isServer = value;
		}

		public bool GetIsServer()
		{
			return this.isServer;
		}

		public void SetSequenceNumber(long value)
		{
			this.sequenceNumber = value;
		}

		public long GetSequenceNumber()
		{
			return this.sequenceNumber;
		}

		/// <summary>
		/// Finds "SSH-" case-insensitively and drops whatever text comes before it. For
		/// "abcSSH-2.0-x", pos is 3 and the result is "SSH-2.0-x". A string that starts with "SSH-"
		/// (pos 0), or has no match (pos -1), comes back unchanged.
		/// </summary>
		private string StripBanner(string value)
		{
			int pos = (value.ToUpper(System.Globalization.CultureInfo.InvariantCulture)).IndexOf("SSH-", System.StringComparison.Ordinal);
			if (pos > 0) return StringUtil.SubstringFrom(value, pos);
			return value;
		}

		/// <summary>
		/// Builds the exchange hash from both version strings, both KEXINIT payloads, the host key
		/// and the algorithm-specific values, and stores it. ECDH always needs ComputeSharedSecret
		/// to succeed. For plain DH a failure there is caught, and the hash is instead computed
		/// with KeyDerivation from the exponent and public values, so the secret never has to be
		/// held.
		/// </summary>
		protected internal void ComputeExchangeHash()
		{
			bool isEcdh = KexAlgorithms.IsEcdh(this.kexAlgorithm);
			bool secretComputed = true;
			if (isEcdh)
			{
				ComputeSharedSecret();
			}
			else
			{
				try
				{
					ComputeSharedSecret();
				}
				catch
				{
					secretComputed = false;
				}

				if (!secretComputed)
				{
					BigNumber secret;

					// Both roles raise the peer's public value to the private exponent, only to
					// learn the secret's encoded length. A length of 7 mod 8 is rejected with code
					// 1200 before anything is written.
					if (IsServerRole())
					{
						secret = this.publicValueE.ModPow(this.privateExponent, this.dhPrime);
						this.sharedSecretLength = secret.ToByteArray().Length;
						if (this.sharedSecretLength % 8 == 7)
						{
							throw new SshException(1200, "key length mod 8 equals 7");
						}
					}
					else
					{
						secret = this.publicValueF.ModPow(this.privateExponent, this.dhPrime);
						this.sharedSecretLength = secret.ToByteArray().Length;
						if (this.sharedSecretLength % 8 == 7)
						{
							throw new SshException(1200, "key length mod 8 equals 7");
						}
					}
				}
			}

			SftpPacket local = new SftpPacket();
			local.WriteString(StripBanner(this.clientVersion));
			local.WriteString(StripBanner(this.serverVersion));
			local.WriteBlob(this.clientKexInit);
			local.WriteBlob(this.serverKexInit);
			local.WriteBlob(this.hostKeyBlob);
			// Group exchange also hashes the size request: min and max are written only in the
			// newer request form, preferred always. Then come the prime, generator, E and F, in
			// that order.
			if (KexAlgorithms.IsGroupExchange(this.kexAlgorithm))
			{
				if (!this.oldGroupExchange)
				{
					local.WriteUInt32(this.minGroupSize);
				}
				local.WriteUInt32(this.preferredGroupSize);
				if (!this.oldGroupExchange)
				{
					local.WriteUInt32(this.maxGroupSize);
				}
				local.WriteBlob(this.dhPrime.ToByteArray());
				local.WriteBlob(this.dhGenerator.ToByteArray());
				local.WriteBlob(this.publicValueE.ToByteArray());
				local.WriteBlob(this.publicValueF.ToByteArray());

				if (secretComputed)
				{
					local.WriteBlob(this.sharedSecret.ToByteArray());
				}
				else
				{
					// Without the secret, only its 32-bit length is written, plus one zero pad
					// byte when the length is 1 mod 8. KeyDerivation later receives this buffer as
					// the prefix.
					local.WriteUInt32(this.sharedSecretLength);
					if (this.sharedSecretLength % 8 == 1)
					{
						local.WritePadByte(0);
					}
				}
			}
			else if (isEcdh)
			{
				local.WriteBlob(this.clientEcdhPublicKey);
				local.WriteBlob(this.serverEcdhPublicKey);
				local.WriteBlob(this.sharedSecret.ToByteArray());
			}
			else
			{
				local.WriteBlob(this.publicValueE.ToByteArray());
				local.WriteBlob(this.publicValueF.ToByteArray());

				if (secretComputed)
				{
					local.WriteBlob(this.sharedSecret.ToByteArray());
				}
				else
				{
					local.WriteUInt32(this.sharedSecretLength);

					if (this.sharedSecretLength % 8 == 1)
					{
						local.WritePadByte(0);
					}
				}
			}

			try
			{
				// The non-short-circuit | evaluates both flags; either one is enough to hash the
				// buffer directly with the selected algorithm.
				if (isEcdh | secretComputed)
				{
					this.exchangeHash = this.exchangeHashAlgorithm.ComputeHash(local.ToArray());
				}
				else
				{
					// The argument order of the two public values depends on role: a server passes
					// F then E, a client E then F.
					if (IsServerRole())
					{
						this.exchangeHash = KeyDerivation.ComputeHash(this.publicValueF, this.publicValueE, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), local.ToArray(), null);
					}
					else
					{
						this.exchangeHash = KeyDerivation.ComputeHash(this.publicValueE, this.publicValueF, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), local.ToArray(), null);
					}
				}
			}
			catch (CryptographicException ex)
			{
				string @string = "Failed to generate exchange hash: " + SshException.FormatMessage(ex);
				throw new SshException(1011, @string);
			}

			// Only the first exchange hash becomes the session identifier; later exchanges on the
			// same object keep the original.
			if (this.sessionIdentifier == null)
			{
				this.sessionIdentifier = this.exchangeHash;
			}
		}

		/// <summary>
		/// Maps both the platform and the managed hash classes to one name for KeyDerivation; any
		/// other type yields "UNKNOWN".
		/// </summary>
		private string GetHashAlgorithmName(HashAlgorithm sw)
		{
			if (sw is SHA1 || sw is ManagedSha1) return "SHA1";
			else if (sw is SHA256 || sw is ManagedSha256) return "SHA256";
			else if (sw is SHA384 || sw is ManagedSha384) return "SHA384";
			else if (sw is SHA512 || sw is ManagedSha512) return "SHA512";
			else return "UNKNOWN";
		}

		/// <summary>
		/// In FIPS mode this defers to ComputeExchangeHash. Otherwise it requires
		/// ComputeSharedSecret to succeed and always hashes the secret itself, with the same field
		/// layout as ComputeExchangeHash.
		/// </summary>
		protected internal void ComputeExchangeHashCore()
		{
			if (ChannelBase.FipsMode)
			{
				ComputeExchangeHash();
			}
			else
			{
				ComputeSharedSecret();

				SftpPacket local = new SftpPacket();
				local.WriteString(StripBanner(this.clientVersion));
				local.WriteString(StripBanner(this.serverVersion));
				local.WriteBlob(this.clientKexInit);
				local.WriteBlob(this.serverKexInit);
				local.WriteBlob(this.hostKeyBlob);
				if (KexAlgorithms.IsGroupExchange(this.kexAlgorithm))
				{
					if (!this.oldGroupExchange)
					{
						local.WriteUInt32(this.minGroupSize);
					}
					local.WriteUInt32(this.preferredGroupSize);
					if (!this.oldGroupExchange)
					{
						local.WriteUInt32(this.maxGroupSize);
					}
					local.WriteBlob(this.dhPrime.ToByteArray());
					local.WriteBlob(this.dhGenerator.ToByteArray());
					local.WriteBlob(this.publicValueE.ToByteArray());
					local.WriteBlob(this.publicValueF.ToByteArray());

					local.WriteBlob(this.sharedSecret.ToByteArray());
				}
				else if (KexAlgorithms.IsEcdh(this.kexAlgorithm))
				{
					local.WriteBlob(this.clientEcdhPublicKey);
					local.WriteBlob(this.serverEcdhPublicKey);
					local.WriteBlob(this.sharedSecret.ToByteArray());
				}
				else
				{
					local.WriteBlob(this.publicValueE.ToByteArray());
					local.WriteBlob(this.publicValueF.ToByteArray());

					local.WriteBlob(this.sharedSecret.ToByteArray());
				}

				try
				{
					this.exchangeHash = this.exchangeHashAlgorithm.ComputeHash(local.ToArray());
				}
				catch (CryptographicException ex)
				{
					string @string = "Failed to generate exchange hash: " + SshException.FormatMessage(ex);
					throw new SshException(1011, @string);
				}

				if (this.sessionIdentifier == null)
				{
					this.sessionIdentifier = this.exchangeHash;
				}
			}
		}

		/// <summary>
		/// Computes the hash lazily on first use, so DeriveKey may trigger the whole exchange-hash
		/// computation.
		/// </summary>
		public byte[] GetExchangeHash()
		{
			if (this.exchangeHash == null)
			{
				ComputeExchangeHashCore();
			}
			return this.exchangeHash;
		}

		/// <summary>
		/// Lazily fills the identifier by computing the exchange hash when nothing has set it yet.
		/// </summary>
		public byte[] GetSessionIdentifier()
		{
			if (this.sessionIdentifier == null)
			{
				ComputeExchangeHashCore();
			}
			return this.sessionIdentifier;
		}

		/// <summary>
		/// Letters A/C/E are the client's IV, key and MAC key, and B/D/F are the server's. MAC keys
		/// are skipped for AEAD ciphers, which leaves those fields as they were.
		/// </summary>
		protected internal void DeriveKeys()
		{
			this.clientIV = this.DeriveKey('A', CipherInfo.GetIvLength(this.clientCipherName));
			this.clientKey = this.DeriveKey('C', CipherInfo.GetKeyLength(this.clientCipherName));
			if (!IsAeadCipher(this.clientCipherName)) this.clientMacKey = this.DeriveKey('E', CipherInfo.GetMacKeyLength(this.clientMacName, this.macKeyMode));

			this.serverIV = this.DeriveKey('B', CipherInfo.GetIvLength(this.serverCipherName));
			this.serverKey = this.DeriveKey('D', CipherInfo.GetKeyLength(this.serverCipherName));
			if (!IsAeadCipher(this.serverCipherName)) this.serverMacKey = this.DeriveKey('F', CipherInfo.GetMacKeyLength(this.serverMacName, this.macKeyMode));
		}

		/// <summary>
		/// Same expansion as DeriveKey, except that when no shared secret is held, the secret is
		/// replaced by the length prefix, and each digest is produced by KeyDerivation from the DH
		/// values and the role-ordered public values.
		/// </summary>
		private byte[] DeriveKeyFips(char keyLetter, int keyLength)
		{
			bool hasSecret = this.sharedSecret != null;
			byte[] secretBytes = null;
			SftpPacket secretPrefix = new SftpPacket();
			try
			{
				// The exchange hash is fetched before sessionIdentifier is read, so the identifier
				// is filled by the time it is written.
				byte[] key = new byte[keyLength];
				byte[] hashValue = GetExchangeHash();
				SftpPacket data = new SftpPacket();
				if (hasSecret)
				{
					secretBytes = this.sharedSecret.ToByteArray();
					data.WriteBlob(secretBytes);
				}
				else
				{
					secretPrefix.WriteUInt32(this.sharedSecretLength);
					if (this.sharedSecretLength % 8 == 1) secretPrefix.WritePadByte(0);
				}

				data.WriteBytes(hashValue);
				data.WriteByte((byte)keyLetter);
				data.WriteBytes(this.sessionIdentifier);
				byte[] digest = null;
				if (hasSecret)
				{
					digest = this.exchangeHashAlgorithm.ComputeHash(data.ToArray());
				}
				else
				{
					if (IsServerRole())
						digest = KeyDerivation.ComputeHash(this.publicValueF, this.publicValueE, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), secretPrefix.ToArray(), data.ToArray());
					else
						digest = KeyDerivation.ComputeHash(this.publicValueE, this.publicValueF, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), secretPrefix.ToArray(), data.ToArray());
				}

				// The first digest covers secret, hash, letter and session id. Each later round
				// covers secret, hash and all key bytes so far, until keyLength is reached.
				int count = Math.Min(digest.Length, keyLength);
				ArrayUtil.Copy(digest, 0, key, 0, count);
				while (count < key.Length)
				{
					data = new SftpPacket();
					if (hasSecret) data.WriteBlob(secretBytes);
					data.WriteBytes(hashValue);
					data.WriteBytes(key, 0, count);
					if (hasSecret)
					{
						digest = this.exchangeHashAlgorithm.ComputeHash(data.ToArray());
					}
					else
					{
						if (IsServerRole())
							digest = KeyDerivation.ComputeHash(this.publicValueF, this.publicValueE, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), secretPrefix.ToArray(), data.ToArray());
						else
							digest = KeyDerivation.ComputeHash(this.publicValueE, this.publicValueF, this.privateExponent, this.dhPrime, this.dhGenerator, DhHashMode.Standard, GetHashAlgorithmName(this.exchangeHashAlgorithm), secretPrefix.ToArray(), data.ToArray());
					}

					ArrayUtil.Copy(digest, 0, key, count, Math.Min(keyLength - count, digest.Length));
					// count grows by a full digest even when fewer bytes were copied, so it may
					// pass keyLength; that only ends the loop.
					count += digest.Length;
				}
				return key;
			}
			catch (CryptographicException ex)
			{
				string @string = string.Concat("Failed to calculate key '", keyLetter.ToString(), "': ", SshException.FormatMessage(ex));
				throw new SshException(1012, @string);
			}
		}

		/// <summary>
		/// Expands the shared secret into keyLength bytes for one key letter. With SHA-1 and
		/// keyLength 32: the first digest fills bytes 0–19, a second digest over K||H||key[0..20)
		/// supplies 12 more, count becomes 40, and the loop ends. FIPS mode with non-ECDH exchanges
		/// goes through DeriveKeyFips instead.
		/// </summary>
		public byte[] DeriveKey(char keyLetter, int keyLength)
		{
			if (ChannelBase.FipsMode && !KexAlgorithms.IsEcdh(this.kexAlgorithm))
			{
				return this.DeriveKeyFips(keyLetter, keyLength);
			}

			try
			{
				byte[] key = new byte[keyLength];
				byte[] hashValue = GetExchangeHash();
				byte[] secretBytes = this.sharedSecret.ToByteArray();
				SftpPacket data = new SftpPacket();
				data.WriteBlob(secretBytes);
				data.WriteBytes(hashValue);
				data.WriteByte((byte)keyLetter);
				data.WriteBytes(this.sessionIdentifier);
				byte[] digest = this.exchangeHashAlgorithm.ComputeHash(data.ToArray());
				int count = Math.Min(digest.Length, keyLength);
				System.Array.Copy(digest, 0, key, 0, count);
				while (count < key.Length)
				{
					data = new SftpPacket();
					data.WriteBlob(secretBytes);
					data.WriteBytes(hashValue);
					data.WriteBytes(key, 0, count);
					digest = this.exchangeHashAlgorithm.ComputeHash(data.ToArray());
					System.Array.Copy(digest, 0, key, count, System.Math.Min(keyLength - count, digest.Length));
					count += digest.Length;
				}
				return key;
			}
			catch (CryptographicException ex)
			{
				string @string = string.Concat("Failed to calculate key '", keyLetter.ToString(), "': ", SshException.FormatMessage(ex));
				throw new SshException(1012, @string);
			}
		}

		/// <summary>
		/// Builds the sending side: the cipher (direction 1), the MAC with its byte length and
		/// encrypt-then-MAC flag, and an optional zlib compressor. Compression starts inactive
		/// whatever was negotiated.
		/// </summary>
		protected internal void ConfigureOutbound(string transformAlgorithm, byte[] iV, byte[] key2, string verifyAlgorithm, byte[] key1, string compAlgorithm)
		{
			try
			{
				this.outboundCounter = (null);
				this.outboundTransform = this.CreateCipher(transformAlgorithm, 1, key2, iV);
				this.outboundBlockSize = CryptoFactory.GetBlockSize(this.outboundTransform);

				// Handle RC4 compatibility.
				if (transformAlgorithm.Equals("arcfour128") || transformAlgorithm.Equals("arcfour256"))
				{
					try
					{
						this.outboundTransform.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
					}
					catch (System.Exception)
					{
					}
				}

				if (verifyAlgorithm.Equals("none"))
				{
					this.outboundMac = null;
					this.outboundMacLength = 0;
				}
				else
				{
					// Disassemble the verification algorithm.
					string[] values = StringUtil.Split(verifyAlgorithm, "-");
					string verifyHashName = StringUtil.Join(string.Empty, values, 0, 2);
					if(verifyHashName.Equals("hmacsha2"))
					{
						if(values.Length < 3 || values[2].Equals("256"))
							verifyHashName = "hmacsha256";
						else
							verifyHashName = "hmacsha" + values[2];

					}
					this.outboundEncryptThenMac = values[values.Length - 1].Equals("etm@openssh.com");

					// Find the algorithm itself.
					this.outboundMac = null;
					// With a FIPS provider active, the FIPS HMAC is tried first; any failure falls
					// back to the ordinary factory.
					if (CryptoProvider.GetCurrent() is FipsProviderType)
					{
						try
						{
							this.outboundMac = CryptoFactory.CreateFipsHmac(verifyHashName, true);
						}
						catch (System.Exception)
						{
						}
					}
					if(this.outboundMac == null) this.outboundMac = CryptoFactory.CreateHmac(verifyHashName);

					// Check for truncation.
					CryptoFactory.SetHmacKey(this.outboundMac, key1);
					this.outboundMacLength = CryptoFactory.GetHashSize(this.outboundMac);
					// The hash size is in bits; a "-96" name truncates it to 96, and dividing by 8
					// gives bytes, for example 12 for hmac-sha1-96 and 20 for hmac-sha1.
					int pos = verifyAlgorithm.IndexOf("-96", System.StringComparison.Ordinal);
					if (pos > -1)
					{
						this.outboundMacLength = 96;
					}
					this.outboundMacLength /= 8;
				}

				if (compAlgorithm.Equals("zlib"))
				{
					this.compressor = new ZlibCompressor();
					this.compressBuffer = new byte[65536];
				}
				else
				{
					this.compressor = null;
					this.compressBuffer = null;
				}

				this.compressionActive = false;
			}
			catch (CryptographicException ex)
			{
				string @string = "Error calculating encryption keyset: " + SshException.FormatMessage(ex);
				throw new SshException(1006, @string);
			}
		}

		/// <summary>
		/// Direction 0 builds the inbound transform and any other value builds the outbound one.
		/// Each branch also resets or sets the matching counter field, which TransformCtr later
		/// uses as the live counter.
		/// </summary>
		protected internal ICryptoTransform CreateCipher(string algorithmName, int direction, byte[] key, byte[] iv)
		{
			SymmetricAlgorithm symmetricAlgorithm = null;
			bool isCounterMode = false;
			byte[] transformIv = iv;

			// AES-GCM keeps a private copy of the IV as the counter and hands key and IV to
			// PacketCipher.
			if (algorithmName.EndsWith("-gcm@openssh.com", System.StringComparison.Ordinal) && algorithmName.StartsWith("aes", System.StringComparison.Ordinal))
			{
				if (direction == 0)
					this.inboundCounter = (byte[])(iv).Clone();
				else
					this.outboundCounter = (byte[])iv.Clone();

				return new PacketCipher(key, transformIv, 128, (direction != 0), false);
			}
			else if (algorithmName.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("chacha20-poly1305@openssh.com"))
			{
				if (ChannelBase.FipsMode)
					throw new SshException(702, "Could not create symmetric algorithm: " + algorithmName + ". Not supported in FIPS mode.");

				// ChaCha20-Poly1305 is refused in FIPS mode. Its counter is the low 32 bits of the
				// current sequence number as big-endian bytes, so it depends on the sequence at
				// the moment of the call.
				if (direction == 0)
					this.inboundCounter = StringUtil.ToBigEndianBytes(this.inboundSequence & 0xffffffff);
				else
					this.outboundCounter = StringUtil.ToBigEndianBytes(this.outboundSequence & 0xffffffff);

				return new PacketCipher(key, transformIv, 128, (direction != 0), true);
			}
			else
			{
				// CTR is run as ECB with no IV: the stripped base name, "aes128" for example, is
				// created raw. The copied IV becomes the counter that TransformCtr encrypts to
				// make keystream.
				if (algorithmName.EndsWith("-ctr", System.StringComparison.Ordinal))
				{
					algorithmName = StringUtil.Substring(algorithmName, 0, algorithmName.Length - 4);
					if (CryptoProvider.GetCurrent() is FipsProviderType)
					{
						try
						{
							symmetricAlgorithm = CryptoFactory.CreateFipsSymmetric(algorithmName, 2);
						}
						catch (System.Exception)
						{
						}
					}
					if(symmetricAlgorithm == null) symmetricAlgorithm = CryptoFactory.CreateSymmetric(algorithmName);
					CryptoFactory.SetCipherMode(symmetricAlgorithm, CipherMode.ECB);
					transformIv = null;
					isCounterMode = true;
				}
				else
				{
					if (CryptoProvider.GetCurrent() is FipsProviderType)
					{
						try
						{
							symmetricAlgorithm = CryptoFactory.CreateFipsSymmetric(algorithmName, 2);
						}
						catch (System.Exception)
						{
						}
					}
					if(symmetricAlgorithm == null) symmetricAlgorithm = CryptoFactory.CreateSymmetric(algorithmName);
					CryptoFactory.SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				}

				// With no padding, the transform must be fed whole blocks; the packet layer is
				// responsible for that.
				CryptoFactory.SetPaddingMode(symmetricAlgorithm, PaddingMode.None);
				if (direction == 0)
				{
					// CTR returns an encryptor even for inbound data, because decryption XORs the
					// same encrypted counter stream.
					if (isCounterMode)
					{
						this.inboundCounter = (byte[])(iv).Clone();
						return symmetricAlgorithm.CreateEncryptor(key, transformIv);
					}
					this.inboundCounter = null;
					return symmetricAlgorithm.CreateDecryptor(key, transformIv);
				}
				else
				{
					if (isCounterMode)
					{
						this.outboundCounter = (byte[])(iv).Clone();
					}
					else
					{
						this.outboundCounter = null;
					}
					return symmetricAlgorithm.CreateEncryptor(key, transformIv);
				}
			}
		}

		/// <summary>
		/// Mirror of ConfigureOutbound for received data, with direction 0. It also sizes
		/// inboundMacBuffer to the MAC length, which is zero when the MAC is "none".
		/// </summary>
		protected internal void ConfigureInbound(string transformAlgorithm, byte[] iV, byte[] key2, string verifyAlgorithm, byte[] key1, string compAlgorithm)
		{
			try
			{
				this.inboundCounter = (null);
				this.inboundTransform = this.CreateCipher(transformAlgorithm, 0, key2, iV);
				this.inboundBlockSize = CryptoFactory.GetBlockSize(this.inboundTransform);

				// Handle RC4 compatibility.
				if (transformAlgorithm.Equals("arcfour128") || transformAlgorithm.Equals("arcfour256"))
				{
					try
					{
						this.inboundTransform.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
					}
					catch (System.Exception)
					{
					}
				}

				if (verifyAlgorithm.Equals("none"))
				{
					this.inboundMac = null;
					this.inboundMacLength = 0;
				}
				else
				{
					// Disassemble the verification algorithm.
					string[] values = StringUtil.Split(verifyAlgorithm, "-");
					string verifyHashName = StringUtil.Join(string.Empty, values, 0, 2);
					if(verifyHashName.Equals("hmacsha2"))
					{
						if(values.Length < 3 || values[2].Equals("256"))
							verifyHashName = "hmacsha256";
						else
							verifyHashName = "hmacsha" + values[2];

					}
					this.inboundEncryptThenMac = values[values.Length - 1].Equals("etm@openssh.com");

					// Find the algorithm itself.
					this.inboundMac = null;
					if (CryptoProvider.GetCurrent() is FipsProviderType)
					{
						try
						{
							this.inboundMac = CryptoFactory.CreateFipsHmac(verifyHashName, true);
						}
						catch (System.Exception)
						{
						}
					}
					if(this.inboundMac == null) this.inboundMac = CryptoFactory.CreateHmac(verifyHashName);

					// Check for truncation.
					CryptoFactory.SetHmacKey(this.inboundMac, key1);
					this.inboundMacLength = CryptoFactory.GetHashSize(this.inboundMac);
					int pos = verifyAlgorithm.IndexOf("-96", System.StringComparison.Ordinal);
					if (pos > -1)
					{
						this.inboundMacLength = 96;
					}
					this.inboundMacLength /= 8;
				}

				// Allocate memory for auth code checksum.
				this.inboundMacBuffer = new byte[this.inboundMacLength];

				if (compAlgorithm.Equals("zlib"))
				{
					this.decompressor = new ZlibDecompressor();
					this.decompressBuffer = new byte[65536];
				}
				else
				{
					this.decompressor = null;
					this.decompressBuffer = null;
				}

				this.decompressionActive = false;
			}
			catch (CryptographicException ex)
			{
				string @string = "Error calculating decryption keyset: " + SshException.FormatMessage(ex);
				throw new SshException(1006, @string);
			}
		}

		/// <summary>
		/// With a counter, pads inLength up to whole blocks of counter values: inLength 20 with a
		/// 16-byte counter gives 2 blocks (32 bytes). The counter advances twice, and only 20 bytes
		/// are XORed and returned. The counter array is updated in place, so it carries over
		/// between calls. Without a counter, this is a plain TransformBlock.
		/// </summary>
		protected internal int TransformCtr(ICryptoTransform transform, byte[] iv, byte[] inBuffer, int inStart, int inLength, byte[] outBuffer, int outStart)
		{
			if (iv != null)
			{
				// Create a new buffer that is a multiple of the IV size.
				int blockSize = iv.Length;
				int numCopies = (inLength + blockSize - 1) / blockSize;
				byte[] inBuff2 = new byte[numCopies * blockSize];

				// Fill with copies of IV.
				for (int i = 0; i < numCopies; i++)
				{
					System.Array.Copy(iv, 0, inBuff2, blockSize * i, blockSize);

					// Increment the IV
					IncrementCounter(iv);
				}

				// Do the block transformation in place.
				transform.TransformBlock(inBuff2, 0, inBuff2.Length, inBuff2, 0);

				// Combine the block output with the input.
				for (int i = 0; i < inLength; i++)
				{
					outBuffer[outStart + i] = (byte) (inBuff2[i] ^ inBuffer[inStart + i]);
				}

				return inLength;
			}
			else
			{
				return transform.TransformBlock(inBuffer, inStart, inLength, outBuffer, outStart);
			}
		}

		/// <summary>
		/// This is a rollover increment that does not change byte array length.
		/// </summary>
		/// <param name="IV"> Bytes to be incremented in big endian value representation in a byte array. </param>
		public static void IncrementCounter(byte[] IV)
		{
			for (int i = IV.Length - 1; i >= 0; i--)
			{
				// A 0xFF byte wraps to 0 and the carry moves left: {0x00,0xFF} becomes
				// {0x01,0x00}. An array of all 0xFF rolls over to all zeros.
				if ((IV[i] & 0xFF) == 0xFF)
				{
					IV[i] = 0;
				}
				else
				{
					IV[i]++;
					break;
				}
			}
		}

		/// <summary>
		/// Reports 0 both when no pending buffer exists and when it is empty.
		/// </summary>
		protected internal int GetBufferedLength()
		{
			if (this.pendingBuffer == null || !this.pendingBuffer.HasPending())
			{
				return 0;
			}
			return this.pendingBuffer.PendingLength();
		}

		/// <summary>
		/// Encodes a key handle in SSH wire form. RSA is written as name, exponent, modulus;
		/// Edwards keys as name and raw public key; ECDSA as the prefixed name, curve name and
		/// encoded point. Any other parameter object is cast to DSAParameters, written as an empty
		/// name string then P, Q, G and Y.
		/// </summary>
		protected internal byte[] GetPublicKeyBlob(PublicKeyHandle keyHandle)
		{
			SftpPacket enBuffer = new SftpPacket();
			object obj = GetKeyParameters(keyHandle, true);
			if (obj is RSAParameters)
			{
				RSAParameters rSAParameters = (RSAParameters) obj;
				enBuffer.WriteString("ssh-rsa");
				enBuffer.WriteBlob((new BigNumber(1, rSAParameters.Exponent)).ToByteArray());
				enBuffer.WriteBlob((new BigNumber(1, rSAParameters.Modulus)).ToByteArray());
			}
			else if (obj is EcKeyParameters)
			{
				if (((EcKeyParameters)obj).IsEdwardsCurve())
				{
					EcKeyParameters edKey = (EcKeyParameters)obj;
					// Curve value 3 is written as "ssh-ed25519"; every other Edwards curve value
					// is written as "ssh-ed448".
					enBuffer.WriteString(edKey.Curve == 3 ? "ssh-ed25519" : "ssh-ed448");
					enBuffer.WriteBlob(edKey.PublicKey);
				}
				else
				{
					EcKeyParameters ecKey = (EcKeyParameters)obj;

					string key = CurveNameMap.GetName(ecKey.Curve);

					enBuffer.WriteString("ecdsa-sha2-" + key);
					enBuffer.WriteString(key);
					enBuffer.WriteBlob(ecKey.EncodePoint(false));
				}
			}
			else
			{
				DSAParameters dSAParameters = (DSAParameters) (obj);
				enBuffer.WriteString(string.Empty);
				enBuffer.WriteBlob((new BigNumber(1, dSAParameters.P)).ToByteArray());
				enBuffer.WriteBlob((new BigNumber(1, dSAParameters.Q)).ToByteArray());
				enBuffer.WriteBlob((new BigNumber(1, dSAParameters.G)).ToByteArray());
				enBuffer.WriteBlob((new BigNumber(1, dSAParameters.Y)).ToByteArray());
			}
			return enBuffer.ToArray();
		}
	}
}
