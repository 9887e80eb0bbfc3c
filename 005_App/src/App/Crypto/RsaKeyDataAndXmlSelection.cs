/*
 * Keeps RSA key components as byte buffers and converts them to and from RSAParameters, PKCS1 or
 * PKCS8 key files and XML through KeyFileParser. It also keeps XML namespace records per element
 * and a small path selector that matches elements while a traversal steps into them. SelectorPath
 * splits a path into PathStep objects and keeps a stack of PathMatchState entries, one per step
 * being matched under some ancestor. For each element entered, UpdateStates must run before
 * MatchesContext, because a state only matches the context it was last advanced into.
 */
using System;
using System.Security.Cryptography;

namespace App.Crypto
{
	/// <summary>
	/// Each RSA component lives in its own TextBuffer, and an empty buffer means the component is
	/// absent, which IsEmpty, IsPrivateIncomplete and ExportParameters all rely on.
	/// </summary>
	internal class RsaKeyData : AsymmetricKeyBase
	{
		/// <summary>
		/// Chooses the export form in both export methods: 0 gives a PKCS1 key file, 2 gives PKCS8,
		/// and any other value gives XML.
		/// </summary>
		private int keyFormat;
		private TextBuffer exponent = new TextBuffer();
		private TextBuffer modulus = new TextBuffer();
		private TextBuffer primeP = new TextBuffer();
		private TextBuffer primeQ = new TextBuffer();
		private TextBuffer exponentDP = new TextBuffer();
		private TextBuffer exponentDQ = new TextBuffer();
		private TextBuffer inverseQ = new TextBuffer();
		private TextBuffer privateD = new TextBuffer();
		/// <summary>
		/// Both text buffers hold only the result of the latest export and are cleared before each
		/// new one.
		/// </summary>
		private TextBuffer publicKeyText = new TextBuffer();
		private TextBuffer privateKeyText = new TextBuffer();

		public RsaKeyData()
		{
			ResetBuffers();
			keyFormat = 0;
		}

		public RsaKeyData(byte[] modulusBytes, byte[] exponentBytes) : this()
		{
			modulus.SetBytes(modulusBytes);
			exponent.SetBytes(exponentBytes);
		}

		/// <summary>
		/// The public exponent and InverseQ stay empty here; the key still counts as
		/// private-complete because d is present.
		/// </summary>
		public RsaKeyData(byte[] modulusBytes, byte[] d, byte[] p, byte[] q, byte[] dp, byte[] dq)
			: this()
		{
			modulus.SetBytes(modulusBytes);
			privateD.SetBytes(d);
			primeP.SetBytes(p);
			primeQ.SetBytes(q);
			exponentDP.SetBytes(dp);
			exponentDQ.SetBytes(dq);
		}

		public byte[] GetExponent()
		{
			return ReadBuffer(exponent);
		}

		public void SetExponent(byte[] b)
		{
			// A null array is passed with length 0, which WriteBuffer treats as a request to clear
			// the buffer.
			WriteBuffer(exponent, b, 0, b == null ? 0 : b.Length);
		}

		public void SetExponent(byte[] b, int s, int l)
		{
			// Copies l bytes starting at offset s, so one component can be taken out of a larger
			// array.
			WriteBuffer(exponent, b, s, l);
		}

		public byte[] GetModulus()
		{
			return ReadBuffer(modulus);
		}

		public void SetModulus(byte[] b)
		{
			WriteBuffer(modulus, b, 0, b == null ? 0 : b.Length);
		}

		public void SetModulus(byte[] b, int s, int l)
		{
			WriteBuffer(modulus, b, s, l);
		}

		public byte[] GetPrimeQ()
		{
			return ReadBuffer(primeQ);
		}

		public void SetPrimeQ(byte[] b)
		{
			WriteBuffer(primeQ, b, 0, b == null ? 0 : b.Length);
		}

		public void SetPrimeQ(byte[] b, int s, int l)
		{
			WriteBuffer(primeQ, b, s, l);
		}

		public byte[] GetPrimeP()
		{
			return ReadBuffer(primeP);
		}

		public void SetPrimeP(byte[] b)
		{
			WriteBuffer(primeP, b, 0, b == null ? 0 : b.Length);
		}

		public void SetPrimeP(byte[] b, int s, int l)
		{
			WriteBuffer(primeP, b, s, l);
		}

		public byte[] GetExponentDP()
		{
			return ReadBuffer(exponentDP);
		}

		public void SetExponentDP(byte[] b)
		{
			WriteBuffer(exponentDP, b, 0, b == null ? 0 : b.Length);
		}

		public void SetExponentDP(byte[] b, int s, int l)
		{
			WriteBuffer(exponentDP, b, s, l);
		}

		public byte[] GetExponentDQ()
		{
			return ReadBuffer(exponentDQ);
		}

		public void SetExponentDQ(byte[] b)
		{
			WriteBuffer(exponentDQ, b, 0, b == null ? 0 : b.Length);
		}

		public void SetExponentDQ(byte[] b, int s, int l)
		{
			WriteBuffer(exponentDQ, b, s, l);
		}

		public byte[] GetInverseQ()
		{
			return ReadBuffer(inverseQ);
		}

		public void SetInverseQ(byte[] b)
		{
			WriteBuffer(inverseQ, b, 0, b == null ? 0 : b.Length);
		}

		public void SetInverseQ(byte[] b, int s, int l)
		{
			WriteBuffer(inverseQ, b, s, l);
		}

		public byte[] GetPrivateD()
		{
			return ReadBuffer(privateD);
		}

		public void SetPrivateD(byte[] b)
		{
			WriteBuffer(privateD, b, 0, b == null ? 0 : b.Length);
		}

		public void SetPrivateD(byte[] b, int s, int l)
		{
			WriteBuffer(privateD, b, s, l);
		}

		public int GetKeyFormat()
		{
			return keyFormat;
		}

		public void SetKeyFormat(int e)
		{
			keyFormat = e;
		}

		public String ExportPublicKeyPem()
		{
			// An empty key exports as an empty string, so the throwing check in WriteXml is never
			// reached from here.
			if(IsEmpty())
			{
				return "";
			}
			publicKeyText.Clear();
			if(keyFormat == 0)
			{
				ExportKeyFile(false, true, publicKeyText);
			}
			else if(keyFormat == 2)
			{
				ExportKeyFile(false, false, publicKeyText);
			}
			else
			{
				WriteXml(false, publicKeyText);
			}
			return publicKeyText.GetText();
		}

		/// <summary>
		/// Buffers are not reset first: a public import overwrites only the modulus and exponent,
		/// so any private components already held stay in place.
		/// </summary>
		public void ImportPublicKeyPem(string e)
		{
			if(e == null || e.Length <= 0)
			{
				return;
			}
			// Throws before any parsing when the trimmed text lacks a recognised start marker.
			ValidateKeyText(e, false);
			// Text that CryptoHelper does not see as PEM is parsed as XML; everything else goes
			// through the key file parser.
			if(CryptoHelper.IsNotPemText(e))
			{
				ReadXml(e, false);
			}
			else
			{
				ImportKeyFile(e, false);
			}
		}

		public String ExportPrivateKeyPem()
		{
			// Needs d, or all four of P, Q, DP and DQ, before anything is written.
			if(IsPrivateIncomplete())
			{
				return "";
			}
			privateKeyText.Clear();
			if(keyFormat == 0)
			{
				ExportKeyFile(true, true, privateKeyText);
			}
			else if(keyFormat == 2)
			{
				ExportKeyFile(true, false, privateKeyText);
			}
			else
			{
				WriteXml(true, privateKeyText);
			}
			return privateKeyText.GetText();
		}

		public void ImportPrivateKeyPem(string e)
		{
			if(e == null || e.Length <= 0)
			{
				return;
			}
			// Private import also checks the marker, and for XML it requires a D element, so a
			// public-only XML key is rejected here.
			ValidateKeyText(e, true);
			if(CryptoHelper.IsNotPemText(e))
			{
				ReadXml(e, true);
			}
			else
			{
				ImportKeyFile(e, true);
			}
		}

		public void ImportPrivateParameters(RSAParameters rsa)
		{
			ImportParameters(rsa, true);
		}

		/// <summary>
		/// A null field in rsa clears the matching buffer through WriteBuffer. With pvt false the
		/// private buffers keep whatever they held before.
		/// </summary>
		public void ImportParameters(RSAParameters rsa, bool pvt)
		{
			SetExponent(rsa.Exponent);
			SetModulus(rsa.Modulus);
			if(pvt)
			{
				SetPrivateD(rsa.D);
				SetPrimeP(rsa.P);
				SetPrimeQ(rsa.Q);
				SetExponentDP(rsa.DP);
				SetExponentDQ(rsa.DQ);
				SetInverseQ(rsa.InverseQ);
			}
		}

		public void ExportPrivateParameters(ref RSAParameters rsaParam)
		{
			ExportParameters(ref rsaParam, true);
		}

		/// <summary>
		/// Only fields whose buffer is non-empty are assigned, so empty components leave the
		/// caller's existing values in rsaParam; both callers here pass a fresh structure.
		/// </summary>
		public void ExportParameters(ref RSAParameters rsaParam, bool pvt)
		{
			if(exponent.GetLength() > 0)
			{
				rsaParam.Exponent = GetExponent();
			}
			if(modulus.GetLength() > 0)
			{
				rsaParam.Modulus = GetModulus();
			}
			if(pvt)
			{
				if(privateD.GetLength() > 0)
				{
					rsaParam.D = GetPrivateD();
				}
				if(primeP.GetLength() > 0)
				{
					rsaParam.P = GetPrimeP();
				}
				if(primeQ.GetLength() > 0)
				{
					rsaParam.Q = GetPrimeQ();
				}
				if(exponentDP.GetLength() > 0)
				{
					rsaParam.DP = GetExponentDP();
				}
				if(exponentDQ.GetLength() > 0)
				{
					rsaParam.DQ = GetExponentDQ();
				}
				if(inverseQ.GetLength() > 0)
				{
					rsaParam.InverseQ = GetInverseQ();
				}
			}
			// Runs after every field is set, whether or not private components were exported.
			CryptoProviderFactory.NormalizeParameters(ref rsaParam);
		}

		/// <summary>
		/// keyFormat is not touched, so a reset key keeps its export format.
		/// </summary>
		public void ResetBuffers()
		{
			exponent.Clear();
			modulus.Clear();
			primeP.Clear();
			primeQ.Clear();
			exponentDP.Clear();
			exponentDQ.Clear();
			inverseQ.Clear();
			privateD.Clear();
			publicKeyText.Clear();
			privateKeyText.Clear();
		}

		public bool IsEmpty()
		{
			// The cached export texts are not checked, only the eight key components.
			if(modulus.GetLength() <= 0 && exponent.GetLength() <= 0 && primeP.GetLength() <= 0 && primeQ.GetLength() <= 0 && exponentDP.GetLength() <= 0 && exponentDQ.GetLength() <= 0 && inverseQ.GetLength() <= 0 && privateD.GetLength() <= 0)
			{
				return true;
			}
			return false;
		}

		public bool IsPrivateIncomplete()
		{
			if(!IsEmpty())
			{
				// Example: P, Q and DP present but DQ and d missing fails this test, so the method
				// returns true.
				if(privateD.GetLength() > 0 || (primeP.GetLength() > 0 && primeQ.GetLength() > 0 && exponentDP.GetLength() > 0 && exponentDQ.GetLength() > 0))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies exactly the source's recorded length for each buffer.
		/// </summary>
		public void CopyPublicFrom(RsaKeyData g)
		{
			modulus.CopyBytes(g.modulus.GetBytes(), g.modulus.GetLength());
			exponent.CopyBytes(g.exponent.GetBytes(), g.exponent.GetLength());
		}

		/// <summary>
		/// keyFormat is not copied, so the target keeps its own export format.
		/// </summary>
		public void CopyFrom(RsaKeyData g)
		{
			privateD.CopyFrom(g.privateD);
			primeP.CopyFrom(g.primeP);
			primeQ.CopyFrom(g.primeQ);
			exponentDP.CopyFrom(g.exponentDP);
			exponentDQ.CopyFrom(g.exponentDQ);
			inverseQ.CopyFrom(g.inverseQ);
			CopyPublicFrom(g);
		}

		private byte[] ReadBuffer(TextBuffer g)
		{
			return g.GetBytes();
		}

		/// <summary>
		/// A null array or a length of zero or less clears the buffer instead of failing. Example:
		/// a 4-byte array with s=2 and l=3 gives 5 &gt; 4, so it throws error 105.
		/// </summary>
		private void WriteBuffer(TextBuffer g, byte[] h, int s, int l)
		{
			if(h == null || l <= 0)
			{
				g.Clear();
				return;
			}
			if(s + l > h.Length)
			{
				throw new EngineException(105, "RSA key parameters incorrect.");
			}
			// Stores a copy of the range, so later changes to the caller's array do not reach the
			// key.
			g.SetBytes(ByteArrayHelper.CopyRange(h, s, l));
		}

		//Exports the key to either a PKCS1 or PKCS8 DER encoded key
		private void ExportKeyFile(bool c, bool d, TextBuffer h)
		{
			// KeyType 1 is the same value ImportKeyFile requires when reading a key back.
			KeyDocument rsaKeyInfo = new KeyDocument();
			// c decides whether private components go into the document, and d picks the PKCS1 or
			// PKCS8 format name.
			ExportParameters(ref rsaKeyInfo.Parameters, c);
			rsaKeyInfo.KeyType = 1;
			h.SetText(KeyFileParser.ExportKey(rsaKeyInfo, d ? "PKCS1" : "PKCS8"));
		}

		private void ImportKeyFile(string s, bool c)
		{
			KeyDocument rsaKeyInfo = new KeyDocument();
			KeyFileParser.ImportKey(rsaKeyInfo, s);
			// Any parsed key whose type is not 1 is rejected with error 122 before any buffer is
			// changed.
			if(rsaKeyInfo.KeyType != 1)
			{
				throw new EngineException(122, "The specified key is invalid.");
			}
			ImportParameters(rsaKeyInfo.Parameters, c);
		}

		public void WriteXml(bool p, TextBuffer k)
		{
			// Throws error 102 on an empty key; the public export path returns early before
			// reaching this.
			if(IsEmpty())
			{
				throw new EngineException(102, "No Key specified.");
			}
			RSAParameters rsaParameters = default(RSAParameters);
			ExportParameters(ref rsaParameters, p);
			k.SetText(KeyFileParser.ExportXml(rsaParameters, p));
		}

		public void ReadXml(string pem, bool pvt)
		{
			// The parser result is unboxed straight to RSAParameters, so any other result type
			// fails at this cast.
			RSAParameters rsaParameters = (RSAParameters)KeyFileParser.ParseKeyText(new CertificateData(17, pem, "", "*"));
			ImportParameters(rsaParameters, pvt);
		}

		/// <summary>
		/// Compares only the start of the trimmed text, except for private XML, where a D or d
		/// element must also appear after the first character.
		/// </summary>
		private void ValidateKeyText(string k, bool pvt)
		{
			bool valid = false;
			if(pvt)
			{
				string derBegin = "-----BEGIN RSA PRIVATE";
				string pemBegin = "-----BEGIN PRIVATE";
				string xmlBegin = "<RSAKeyValue>";
				TextBuffer rsaPrivateKeyBuffer = new TextBuffer();
				rsaPrivateKeyBuffer.SetText(k);
				rsaPrivateKeyBuffer.Trim();
				valid = rsaPrivateKeyBuffer.StartsWith(derBegin) || rsaPrivateKeyBuffer.StartsWith(pemBegin);
				if(!valid && rsaPrivateKeyBuffer.StartsWith(xmlBegin))
				{
					// IndexOf must be greater than 0, so the element counts only when it appears
					// after the opening tag.
					valid = rsaPrivateKeyBuffer.IndexOf("<D>") > 0 || rsaPrivateKeyBuffer.IndexOf("<d>") > 0;
				}
			}
			else
			{
				string derBegin = "-----BEGIN RSA";
				string pemBegin = "-----BEGIN PUBLIC";
				string xmlBegin = "<RSAKeyValue>";
				TextBuffer rsaPublicKeyBuffer = new TextBuffer();
				rsaPublicKeyBuffer.SetText(k);
				rsaPublicKeyBuffer.Trim();
				valid = rsaPublicKeyBuffer.StartsWith(derBegin)
					|| rsaPublicKeyBuffer.StartsWith(pemBegin)
					|| rsaPublicKeyBuffer.StartsWith(xmlBegin);
			}
			if(!valid)
			{
				throw new EngineException(122, "The specified key is invalid.");
			}
		}

		public override object Clone()
		{
			// MemberwiseClone copies field references, so the clone and the original share the
			// same TextBuffer objects, and writing into one buffer changes both.
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// Describes one element during traversal: its name, an id, and two pairs of parallel lists in
	/// which index i of a key list pairs with index i of its URI list. Duplicate keys are allowed,
	/// and every lookup returns the first match.
	/// </summary>
	internal class XmlNamespaceContext
	{
		private bool defaultFlag;
		private int elementId;
		private StringList prefixes = new StringList();
		private StringList prefixUris = new StringList();
		private StringList aliases = new StringList();
		private StringList aliasUris = new StringList();
		private TextBuffer name = new TextBuffer();

		public XmlNamespaceContext()
		{
			Reset();
		}

		public void Reset()
		{
			prefixes.Clear();
			prefixUris.Clear();
			aliases.Clear();
			aliasUris.Clear();
			name.Clear();
			defaultFlag = false;
			// -1 marks a context with no id assigned yet.
			elementId = -1;
		}

		public string GetName()
		{
			return name.GetText();
		}

		public void SetName(string s)
		{
			name.SetText(s);
		}

		public bool IsDefaultFlag()
		{
			return defaultFlag;
		}

		public void SetDefaultFlag(bool b)
		{
			defaultFlag = b;
		}

		public void AddPrefix(string tk, string tv)
		{
			// Both adds happen together so the two parallel lists stay the same length.
			prefixes.Add(tk);
			prefixUris.Add(tv);
		}

		public void AddAlias(string qk, string qv)
		{
			aliases.Add(qk);
			aliasUris.Add(qv);
		}

		public bool TryGetPrefixUri(string tk, TextBuffer tv)
		{
			return FindPrefixMatch(prefixes, prefixUris, tk, tv);
		}

		/// <summary>
		/// Linear search. On a hit it writes the paired value into tv and returns true; on a miss
		/// tv is left unchanged.
		/// </summary>
		public static bool FindPrefixMatch(StringList k, StringList v, string tk, TextBuffer tv)
		{
			TextBuffer key = new TextBuffer();
			key.SetText(tk);
			for(int i = 0; i < k.GetCount(); i++)
			{
				if(key.TextEquals(k.GetItem(i)))
				{
					tv.SetText(v.GetItem(i));
					return true;
				}
			}
			return false;
		}

		public bool TryGetAliasUri(string qk, TextBuffer qv)
		{
			TextBuffer key = new TextBuffer();
			key.SetText(qk);
			for(int i = 0; i < aliases.GetCount(); i++)
			{
				if(key.TextEquals(aliases.GetItem(i)))
				{
					qv.SetText(aliasUris.GetItem(i));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares only the part after a colon on both sides. Example: a key "id" matches a stored
		/// alias "ns:id", and "x:id" matches "id" too.
		/// </summary>
		public bool TryMatchLocalAlias(string qk, TextBuffer qv)
		{
			TextBuffer key = new TextBuffer();
			TextBuffer cached = new TextBuffer();
			key.SetText(qk);
			int index = key.IndexOf(":");
			if(index >= 0)
			{
				key.SliceFrom(index + 1);
			}
			for(int i = 0; i < aliases.GetCount(); i++)
			{
				cached.SetText(aliases.GetItem(i));
				index = cached.IndexOf(":");
				if(index >= 0)
				{
					cached.SliceFrom(index + 1);
				}
				if(key.TextEquals(cached.GetText()))
				{
					qv.SetText(aliasUris.GetItem(i));
					return true;
				}
			}
			return false;
		}

		public int GetElementId()
		{
			return elementId;
		}

		public void SetElementId(int id)
		{
			elementId = id;
		}

		public void CopyPrefixes(StringList target)
		{
			CopyPrefixesTo(target, false);
		}

		/// <summary>
		/// Appends only URIs that target does not already hold, in this context's order.
		/// </summary>
		public void AddMissingUris(StringList target)
		{
			for(int i = 0; i < prefixUris.GetCount(); i++)
			{
				if(target.IndexOf(prefixUris.GetItem(i)) == -1)
				{
					target.Add(prefixUris.GetItem(i));
				}
			}
		}

		/// <summary>
		/// With skipExisting false every prefix is appended, duplicates included.
		/// </summary>
		public void CopyPrefixesTo(StringList target, bool skipExisting)
		{
			for(int i = 0; i < prefixes.GetCount(); i++)
			{
				if(!skipExisting || target.IndexOf(prefixes.GetItem(i)) == -1)
				{
					target.Add(prefixes.GetItem(i));
				}
			}
		}

		public void CopyAliases(StringList target)
		{
			for(int i = 0; i < aliases.GetCount(); i++)
			{
				target.Add(aliases.GetItem(i));
			}
		}

		public override string ToString()
		{
			TextBuffer text = new TextBuffer();
			text.SetText(name.ToString());
			text.Append(": ");
			text.Append(prefixes.ToString());
			return text.ToString();
		}
	}

	/// <summary>
	/// Per-element record of namespaces marked as used, plus prefix and URI pairs taken from an
	/// XmlNamespaceContext.
	/// </summary>
	internal class NamespaceUsage
	{
		private int xmlElementId;
		private StringList elementPrefixes = new StringList();
		private StringList elementUris = new StringList();
		private StringList usedNamespaces = new StringList();

		public NamespaceUsage()
		{
			Reset();
		}

		public void Reset()
		{
			usedNamespaces.Clear();
			xmlElementId = -1;
			elementPrefixes.Clear();
			elementUris.Clear();
		}

		public int GetXmlElementId()
		{
			return xmlElementId;
		}

		public void SetXmlElementId(int id)
		{
			xmlElementId = id;
		}

		/// <summary>
		/// Copies from the given context into this object: each prefix not yet recorded is looked
		/// up and appended with its URI, so prefixes already here keep their earlier URI.
		/// </summary>
		public void CopyTo(XmlNamespaceContext context)
		{
			StringList contextPrefixes = new StringList();
			context.CopyPrefixes(contextPrefixes);
			// One buffer is reused for every lookup; each successful lookup overwrites it before
			// it is read.
			TextBuffer uri = new TextBuffer();
			for(int i = 0; i < contextPrefixes.GetCount(); i++)
			{
				if(elementPrefixes.IndexOf(contextPrefixes.GetItem(i)) == -1 && context.TryGetPrefixUri(contextPrefixes.GetItem(i), uri))
				{
					elementPrefixes.Add(contextPrefixes.GetItem(i));
					elementUris.Add(uri.GetText());
				}
			}
		}

		public bool TryGetElementNamespace(string qk, TextBuffer qv)
		{
			return XmlNamespaceContext.FindPrefixMatch(elementPrefixes, elementUris, qk, qv);
		}

		public bool IsNamespaceUsed(string s)
		{
			TextBuffer key = new TextBuffer();
			key.SetText(s);
			for(int i = 0; i < usedNamespaces.GetCount(); i++)
			{
				if(key.TextEquals(usedNamespaces.GetItem(i)))
				{
					return true;
				}
			}
			return false;
		}

		public int UsedNamespaceCount()
		{
			return usedNamespaces.GetCount();
		}

		/// <summary>
		/// Keeps the used list free of duplicates, which is why UnmarkNamespace can stop after one
		/// removal.
		/// </summary>
		public void MarkNamespaceUsed(string s)
		{
			if(!IsNamespaceUsed(s))
			{
				usedNamespaces.Add(s);
			}
		}

		public void UnmarkNamespace(string s)
		{
			TextBuffer key = new TextBuffer();
			key.SetText(s);
			// Scans from the end and removes one matching entry.
			for(int i = usedNamespaces.GetCount() - 1; i >= 0; i--)
			{
				if(key.TextEquals(usedNamespaces.GetItem(i)))
				{
					usedNamespaces.RemoveItemAt(i);
					break;
				}
			}
		}

		public void CopyUsedNamespaces(StringList target)
		{
			// The target is cleared first, so it ends up holding exactly the used namespaces.
			target.Clear();
			for(int i = 0; i < usedNamespaces.GetCount(); i++)
			{
				target.Add(usedNamespaces.GetItem(i));
			}
		}

		public override string ToString()
		{
			TextBuffer s = new TextBuffer();
			s.SetText("XmlElementId:");
			s.Append(xmlElementId.ToString());
			s.Append(" UsedNS:");
			s.Append(usedNamespaces.ToString());
			s.Append(" EleNS:");
			s.Append(elementPrefixes.ToString());
			return s.ToString();
		}
	}

	/*
	 * A single step of an element path such as /Tag1/Tag2/Tag3. A step names an
	 * element and may carry one condition in brackets: an attribute value or an index.
	 */
	internal class PathStep
	{
		/// <summary>
		/// -1 means no index condition; a valid index is 1 or more.
		/// </summary>
		private int index;
		private TextBuffer attrName = new TextBuffer();
		private TextBuffer attrValue = new TextBuffer();
		private TextBuffer localName = new TextBuffer();

		public PathStep()
		{
			Reset();
		}

		//Reset
		public void Reset()
		{
			index = -1;
			attrName.Clear();
			attrValue.Clear();
			localName.Clear();
		}

		private void KeepRange(TextBuffer s, int i, int j)
		{
			s.Slice(i, j);
		}

		private void KeepFrom(TextBuffer s, int i)
		{
			s.SliceFrom(i);
		}

		//Initialize. The method is to strip each of the components piece by piece
		//from the string and then strip the constraint string of content after we're done.
		public int Parse(string s)
		{
			Reset();
			TextBuffer sanitized = new TextBuffer();
			sanitized.SetText(s);
			if(sanitized.StartsWith("@"))
			{
				return ParseAttrPredicate(sanitized.GetText());
			}
			int ss = sanitized.IndexOf("[");
			int se = sanitized.IndexOf("]");
			if(ss >= 0 && se > ss)
			{
				TextBuffer valueWithQuotes = new TextBuffer();
				localName.SetText(s);
				KeepRange(localName, 0, ss);
				localName.Trim();
				valueWithQuotes.SetText(s);
				KeepRange(valueWithQuotes, ss + 1, se);
				valueWithQuotes.Trim();

				// adjust s to remove [...]
				KeepFrom(sanitized, se + 1);
				sanitized.Trim();

				// Example: "item[2]x" fails because text follows the closing bracket.
				if(sanitized.GetLength() > 0)
				{
					// there are more constraints; this is not valid for our purposes
					localName.Clear();
					return 1;
				}
				else if(valueWithQuotes.StartsWith("@"))
				{
					// value contains an @
					return ParseAttrPredicate(valueWithQuotes.GetText());
				}
				else
				{
					// A bracket with no name, such as "[2]", leaves localName empty and sets only
					// the index.
					return ParseIndex(valueWithQuotes.GetText());
				}

			}
			else if(ss < 0 && se < 0)
			{
				//No constraint - just an element
				localName.SetText(s);
				localName.Trim();
				return 0;
			}
			else
			{
				//Doesn't match either pattern
				return 1;
			}
		}

		//Whether an index condition was given
		public bool HasIndex()
		{
			// Zero and negative values never count, because ParseIndex stores -1 for them.
			return index > 0;
		}

		//Whether an attribute condition was given (both name and value)
		public bool HasAttrPredicate()
		{
			return attrName.GetLength() > 0 && attrValue.GetLength() > 0;
		}

		//Whether an element name was given
		public bool HasLocalName()
		{
			return localName.GetLength() > 0;
		}

		//Gets the element name, minus the constraints
		public string GetLocalName()
		{
			return localName.GetText();
		}

		//Gets the index constraint
		public int GetIndex()
		{
			return index;
		}

		//Check an attribute value against the constraint set in this object
		public bool MatchesAttribute(XmlNamespaceContext cg)
		{
			TextBuffer ck = new TextBuffer();
			// Looks up the attribute by its local name so a prefixed attribute still matches.
			// Example: step "@id='x'" matches a context whose alias "ns:id" maps to "x".
			return cg.TryMatchLocalAlias(attrName.GetText(), ck) && ck.TextEquals(attrValue.GetText());
		}

		public bool MatchesElement(XmlNamespaceContext cg)
		{
			if(localName.TextEquals(cg.GetName()))
			{
				return true;
			}
			TextBuffer fullName = new TextBuffer();
			fullName.Append(cg.GetName());
			TextBuffer suffix = new TextBuffer();
			suffix.Append(":");
			suffix.Append(localName.GetText());
			// The suffix must be shorter than the full name, so a name of exactly ":item" does not
			// match "item". Example: "a:item" matches, "myitem" does not.
			if(suffix.GetLength() < fullName.GetLength() && fullName.EndsWith(suffix.GetText()))
			{
				return true;
			}
			return false;
		}

		//Parses an attribute condition of the form @name=value
		private int ParseAttrPredicate(string s)
		{
			TextBuffer valuePart = new TextBuffer();
			valuePart.SetText(s);
			if(valuePart.StartsWith("@"))
			{
				// The '=' must come after the '@', at index 1 or later. "@=x" passes but leaves
				// the name empty, so HasAttrPredicate stays false.
				int e = valuePart.IndexOfChar('=');
				if(e > 0)
				{
					attrName.SetText(valuePart.GetText());
					attrValue.SetText(valuePart.GetText());
					KeepRange(attrName, 1, e);
					KeepFrom(attrValue, e + 1);
					attrName.Trim();
					attrValue.Trim();
					// Quotes are stripped only when the same quote character opens and closes the
					// value. Example: @id = "x" gives name id and value x.
					if(attrValue.StartsWith("\"") && attrValue.EndsWith("\""))
					{
						attrValue.TrimChar('"');
					}
					else if(attrValue.StartsWith("'") && attrValue.EndsWith("'"))
					{
						attrValue.TrimChar('\'');
					}
					return 0;
				}
			}
			// Both parts are cleared on failure so HasAttrPredicate reports false.
			attrName.Clear();
			attrValue.Clear();
			return 1;
		}

		//Parses an index condition
		private int ParseIndex(string s)
		{
			TextBuffer valuePart = new TextBuffer();
			valuePart.SetText(s);
			// Text that ToInt turns into zero or less is rejected, and the index goes back to -1.
			index = valuePart.ToInt();
			if(index > 0)
			{
				return 0;
			}
			else
			{
				index = -1;
				return 1;
			}
		}
	}

	/*
	 * Represents the state of matching one path step while stepping into elements.
	 */
	internal class PathMatchState
	{
		private XmlNamespaceContext originContext;
		private XmlNamespaceContext currentContext;
		private int advanceCount;
		private int nameMatchCount;
		private int stepNumber;
		private TextBuffer expectedName = new TextBuffer();

		public PathMatchState()
		{
			Reset();
		}

		public void Reset()
		{
			expectedName.Clear();
			advanceCount = 0;
			nameMatchCount = 0;
			stepNumber = -1;
			originContext = null;
			currentContext = null;
		}

		//Returns the index of the path step this state checks
		public int GetStepNumber()
		{
			return stepNumber;
		}

		//Returns the context this state was created for
		public XmlNamespaceContext GetOriginContext()
		{
			return originContext;
		}

		//Returns the context most recently stepped into
		public XmlNamespaceContext GetCurrentContext()
		{
			return currentContext;
		}

		public void SetStepNumber(int step)
		{
			stepNumber = step;
		}

		public void SetOriginContext(XmlNamespaceContext context)
		{
			originContext = context;
		}

		//Set the element name that the next step expects
		public void SetExpectedName(string s)
		{
			expectedName.SetText(s);
		}

		//Records that an element was stepped into, counting those whose name matches the expected one
		public void Advance(XmlNamespaceContext context)
		{
			currentContext = context;
			advanceCount++;
			if(expectedName.GetLength() > 0 && NameMatches(context, expectedName.GetText()))
			{
				nameMatchCount++;
			}
		}

		//Check whether the given step's conditions hold for this context.
		//If conditions are met, returns true
		public bool Matches(XmlNamespaceContext context, PathStep step)
		{
			// Only the context most recently passed to Advance can match, so UpdateStates must
			// have run for this element first.
			if(currentContext != context)
			{
				return false;
			}
			if(step.HasLocalName() && !NameMatches(context, step.GetLocalName()))
			{
				return false;
			}
			if(step.HasIndex())
			{
				// Without a name the index counts every child entered so far; with a name it
				// counts only children with that name.
				if(!step.HasLocalName())
				{
					if(advanceCount != step.GetIndex())
					{
						return false;
					}
				}
				else
				{
					if(nameMatchCount != step.GetIndex())
					{
						return false;
					}
				}
			}
			if(step.HasAttrPredicate() && !step.MatchesAttribute(context))
			{
				return false;
			}
			return true;
		}

		//Matches the name exactly or as the local part after a prefix.
		//"action" does not match "addwebsiteaction"
		private bool NameMatches(XmlNamespaceContext context, string s)
		{
			TextBuffer key = new TextBuffer();
			key.SetText(s);
			// Example: "action" matches "action" and "x:action".
			if(key.TextEquals(context.GetName()))
			{
				return true;
			}
			else
			{
				TextBuffer fullName = new TextBuffer();
				fullName.Append(context.GetName());
				TextBuffer suffix = new TextBuffer();
				suffix.Append(":");
				suffix.Append(key.GetText());
				if(suffix.GetLength() < fullName.GetLength() && fullName.EndsWith(suffix.GetText()))
				{
					return true;
				}
			}
			return false;
		}
	}

	internal class SelectorPath
	{
		private const int ModeAttribute = 0;
		private const int ModeElement = 1;
		private const int ModePath = 2;
		private const int ModeAny = 3;
		private const int ResultOk = 0;
		private const int ResultFailed = 1;
		private int mode;
		private TextBuffer sourcePath = new TextBuffer();
		private PathStep singleStep = new PathStep();
		private SharedCore.ObjectList steps = new SharedCore.ObjectList();
		/// <summary>
		/// Stack of PathMatchState entries; the last one belongs to the deepest step matched so
		/// far.
		/// </summary>
		private SharedCore.ObjectList states = new SharedCore.ObjectList();

		public SelectorPath()
		{
			Reset();
		}

		//Reset
		public void Reset()
		{
			mode = 0;
			sourcePath.Clear();
			singleStep.Reset();
			steps.Clear();
			states.Clear();
		}

		//Returns the path as it was given
		public string GetSourcePath()
		{
			return sourcePath.GetText();
		}

		//Parses the path into its steps
		public int ParsePath(string e)
		{
			Reset();
			TextBuffer sanitized = new TextBuffer();
			sanitized.SetText(e);
			sanitized.Trim();
			sourcePath.SetText(e);
			int result = 0;
			if(sanitized.GetLength() == 0 || sanitized.TextEquals("/"))
			{
				mode = ModeAny;
			}
			else if(sanitized.StartsWith("@"))
			{
				result = singleStep.Parse(e);
				if(result == 0)
				{
					mode = ModeAttribute;
				}
			}
			else if(sanitized.StartsWith("/"))
			{
				TextBuffer part = new TextBuffer();
				HeaderReader path = new HeaderReader();
				// Empty parts between slashes are skipped, so "//a//b" gives the two steps a and
				// b.
				path.Init(e, "/");
				while(path.HasNext())
				{
					part.SetText(path.Next());
					part.Trim();
					if(part.GetLength() > 0)
					{
						PathStep step = new PathStep();
						result = step.Parse(part.GetText());
						if(result != 0)
						{
							// Returns at the first step that fails to parse, so mode is not set to
							// ModePath.
							return result;
						}
						steps.Add(step);
					}
				}
				if(result == 0)
				{
					mode = ModePath;
				}
			}
			else
			{
				result = singleStep.Parse(e);
				// Element mode takes a bare name only, so "item[2]" or "item[@id=1]" is rejected
				// here.
				if(singleStep.HasAttrPredicate() || singleStep.HasIndex())
				{
					result = 1;
				}
				if(result == 0)
				{
					mode = ModeElement;
				}
			}
			return result;
		}

		public bool MatchesContext(XmlNamespaceContext context)
		{
			if(mode == ModeAny)
			{
				return true;
			}
			else if(mode == ModeAttribute)
			{
				return singleStep.MatchesAttribute(context);
			}
			else if(mode == ModeElement)
			{
				return singleStep.MatchesElement(context);
			}
			else if(mode == ModePath)
			{
				// Only the last state is consulted, so only the deepest active step can match.
				if(states.GetCount() == 0)
				{
					return false;
				}
				PathMatchState state = (PathMatchState)states.GetLast();
				// A state that has not entered a child can only mean the root matched: for "/a",
				// the root named a gets step number 1, which reaches the step count and returns
				// true.
				if(state.GetCurrentContext() == null)
				{
					if(state.GetStepNumber() >= steps.GetCount())
					{
						return true;
					}
				}
				else if(state.GetStepNumber() < steps.GetCount())
				{
					PathStep step = (PathStep)steps.GetItem(state.GetStepNumber());
					if(state.Matches(context, step))
					{
						//The last step matched
						if(state.GetStepNumber() == steps.GetCount() - 1)
						{
							return true;
						}
						else
						{
							// A middle step matched, so a new state begins matching the next step
							// among this element's children; this element itself still returns
							// false.
							PathMatchState newState = new PathMatchState();
							newState.SetOriginContext(context);
							newState.SetStepNumber(state.GetStepNumber() + 1);
							if(steps.GetCount() > state.GetStepNumber() + 1)
							{
								PathStep nextStep = (PathStep)steps.GetItem(state.GetStepNumber() + 1);
								// The expected name lets Advance count siblings with the same name
								// for an index condition.
								newState.SetExpectedName(nextStep.GetLocalName());
							}
							states.Add(newState);
						}
					}
				}
			}
			else
			{
				return false;
			}
			return false;
		}

		//With no parent, starts matching at the root context.
		//With a parent, advances the state created for that parent and drops the states after it.
		public void UpdateStates(XmlNamespaceContext parent, XmlNamespaceContext context)
		{
			if(mode != ModePath)
			{
				return;
			}
			// A null parent means the root is entered and matching starts over.
			if(parent == null)
			{
				states.Clear();
				PathMatchState state = new PathMatchState();
				state.SetOriginContext(context);
				PathStep step = (PathStep)steps.GetItem(0);
				bool added = false;
				// A first step with a condition is tested against the root's children, while a
				// first step with only a name is matched against the root itself.
				if(step.HasAttrPredicate() || step.HasIndex())
				{
					state.SetStepNumber(0);
					added = true;
				}
				else if(step.MatchesElement(context))
				{
					state.SetStepNumber(1);
					added = true;
				}
				if(added && steps.GetCount() > state.GetStepNumber())
				{
					PathStep nextStep = (PathStep)steps.GetItem(state.GetStepNumber());
					state.SetExpectedName(nextStep.GetLocalName());
				}
				// If the root does not match the first step, no state is added, and no later
				// element can match.
				if(added)
				{
					states.Add(state);
				}
			}
			else
			{
				// Only the first state whose origin is the parent advances. Removing all later
				// states ends the loop and drops states left from a sibling's subtree. Elements
				// whose parent has no state change nothing, so they do not match.
				for(int i = 0; i < states.GetCount(); i++)
				{
					PathMatchState state = (PathMatchState)states.GetItem(i);
					if(state.GetOriginContext() == parent)
					{
						state.Advance(context);
						for(int j = states.GetCount() - 1; j > i; j--)
						{
							states.RemoveItemAt(j);
						}
					}
				}
			}
		}
	}
}
