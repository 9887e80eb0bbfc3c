/*
 * Converts between the algorithm URIs of XML Signature and XML Encryption and short uppercase
 * names or numeric indexes, covering transforms, canonicalisation, digests, MGF1, signatures,
 * ciphers and the Element/Content types. It also provides text helpers, forwards calls to a
 * cursor, and reads values through a navigator. Most mappers test the input with the static
 * TextEquals and write the answer into a TextBuffer the caller supplies; unless a method sets a
 * fallback, that buffer is left untouched when nothing matches. The string helpers share one
 * scratchBuffer, so each call overwrites what the previous call left there. The cursor helpers
 * forward to the IProcessor given to SetCursor, and they do nothing or return 0 while it is null.
 */
using System;
using SharedCore;

namespace App.Crypto
{
	internal class XmlAlgorithmMapper : XmlNodeNavigator
	{
		protected internal const int ReservedCode600 = 600;
		protected internal const int ReservedCode601 = 601;
		protected internal const int ReservedCode602 = 602;
		protected internal const int ReservedCode603 = 603;
		protected internal const int ReservedCode604 = 604;

		protected internal const int ReservedCode605 = 605;
		protected internal const int ReservedCode606 = 606;
		protected internal const int ReservedCode607 = 607;
		protected internal const int ReservedCode608 = 608;
		protected internal const int ReservedCode609 = 609;
		protected internal const int ReservedCode610 = 610;
		protected internal const int ReservedCode611 = 611;
		protected internal const int ReservedCode612 = 612;
		protected internal const int ReservedCode613 = 613;
		protected internal const int ReservedCode614 = 614;

		protected internal const int ReservedMode0 = 0;
		protected internal const int ReservedMode1 = 1;
		protected internal const int ReservedMode2 = 2;

		/// <summary>
		/// Positions 0 to 5 are exactly what GetC14NIndex returns and GetC14NNameByIndex accepts.
		/// Each plain variant sits at an even number and its WithComments variant at the next
		/// number.
		/// </summary>
		protected internal const int C14NIndexInclusive = 0;
		protected internal const int C14NIndexInclusiveComments = 1;
		protected internal const int C14NIndexV11 = 2;
		protected internal const int C14NIndexV11Comments = 3;
		protected internal const int C14NIndexExclusive = 4;
		protected internal const int C14NIndexExclusiveComments = 5;

		/// <summary>
		/// GetDigestIndex returns these values: SHA1 0, SHA224 1, SHA256 2, SHA384 3, SHA512 4 and
		/// MD5 7. It never returns 5 or 6.
		/// </summary>
		protected internal const int DigestIndexSha1 = 0; /* SHA1 */
		protected internal const int DigestIndexSha224 = 1; /* SHA224 */
		protected internal const int DigestIndexSha256 = 2; /* SHA256 */
		protected internal const int DigestIndexSha384 = 3; /* SHA384 */
		protected internal const int DigestIndexSha512 = 4; /* SHA512 */
		protected internal const int DigestIndexUnused5 = 5;
		protected internal const int DigestIndexUnused6 = 6;
		protected internal const int DigestIndexMd5 = 7;

		protected internal const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		protected internal const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
		protected internal const string XmlEnc11Namespace = "http://www.w3.org/2009/xmlenc11#";

		protected internal const string RsaMd5SignatureUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
		protected internal const string RsaSha512SignatureUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
		protected internal const string RsaSha384SignatureUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
		protected internal const string RsaSha224SignatureUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
		protected internal const string RsaSha256SignatureUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		protected internal const string RsaSha1SignatureUri = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		protected internal const string HmacSha1SignatureUri = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
		protected internal const string DsaSha1SignatureUri = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";

		protected internal const string EnvelopedSignatureUri = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
		protected internal const string Base64TransformUri = "http://www.w3.org/2000/09/xmldsig#base64";
		protected internal const string ExcC14NUri = "http://www.w3.org/2001/10/xml-exc-c14n#";
		protected internal const string ExcC14NWithCommentsUri = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
		protected internal const string C14NUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		protected internal const string C14NWithCommentsUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
		protected internal const string C14N11Uri = "http://www.w3.org/2006/12/xml-c14n11";
		protected internal const string C14N11WithCommentsUri = "http://www.w3.org/2006/12/xml-c14n11#WithComments";
		protected internal const string Mgf1Sha1Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
		protected internal const string Mgf1Sha224Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha224";
		protected internal const string Mgf1Sha256Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha256";
		protected internal const string Mgf1Sha384Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha384";
		protected internal const string Mgf1Sha512Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha512";

		/// <summary>
		/// The digest mappers pair these URIs with the names below. The SHA-224 and SHA-384 URIs
		/// use the xmldsig-more namespace, while SHA-256 and SHA-512 use the xmlenc namespace.
		/// </summary>
		public const string Sha512DigestUri = "http://www.w3.org/2001/04/xmlenc#sha512";
		public const string Sha384DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha384";
		public const string Sha256DigestUri = "http://www.w3.org/2001/04/xmlenc#sha256";
		public const string Sha224DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha224";
		public const string Sha1DigestUri = "http://www.w3.org/2000/09/xmldsig#sha1";
		public const string Md5DigestUri = "http://www.w3.org/2001/04/xmldsig-more#md5";

		protected internal const string RsaSha1Name = "RSA-SHA1";
		protected internal const string RsaSha256Name = "RSA-SHA256";
		protected internal const string DsaSha1Name = "DSA-SHA1";
		protected internal const string HmacSha1Name = "HMAC-SHA1";

		protected internal const string C14NName = "C14N";
		protected internal const string C14NCommentsName = "C14N_COMMENTS";
		protected internal const string C14N11Name = "C14N11";
		protected internal const string C14N11CommentsName = "C14N11_COMMENTS";
		protected internal const string ExcC14NName = "EXC_C14N";
		protected internal const string ExcC14NCommentsName = "EXC_C14N_COMMENTS";
		protected internal const string EnvelopedName = "ENVELOPED";
		protected internal const string Base64Name = "BASE64";

		public const string Sha1Name = "SHA1";
		public const string Sha224Name = "SHA224";
		public const string Sha384Name = "SHA384";
		public const string Sha256Name = "SHA256";
		public const string Sha512Name = "SHA512";
		public const string Md5Name = "MD5";
		/// <summary>
		/// Sha1Alias holds the same text as Sha1Name, so a comparison against either one matches
		/// the same input.
		/// </summary>
		public const string Sha1Alias = "SHA1";

		public const int CipherIndex0 = 0;
		public const int CipherIndex1 = 1;
		public const int CipherIndex2 = 2;
		public const int CipherIndex3 = 3;
		public const int CipherIndex4 = 4;
		public const int CipherIndex5 = 5;

		public const string Aes256CbcUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
		public const string Aes128CbcUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
		public const string Aes128GcmUri = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
		public const string Aes192GcmUri = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
		public const string Aes256GcmUri = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
		public const string Aes192CbcUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
		public const string TripleDesCbcUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		public const string DesCbcUri = "http://www.w3.org/2001/04/xmlenc#des-cbc";

		/// <summary>
		/// IsRsaOaepUri accepts the first two of these URIs; RsaPkcs1Uri is not one of them.
		/// </summary>
		public const string RsaOaepMgf1pUri = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		public const string RsaOaepUri = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		public const string RsaPkcs1Uri = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";

		public const string TripleDesName = "3DES";
		public const string Aes128Name = "AES128";
		public const string Aes192Name = "AES192";
		public const string Aes256Name = "AES256";
		public const string DesName = "DES";

		public const string Aes128GcmName = "AES128GCM";
		public const string Aes192GcmName = "AES192GCM";
		public const string Aes256GcmName = "AES256GCM";

		/// <summary>
		/// GetElementTypeIndex returns these two values and GetElementTypeUri accepts them.
		/// </summary>
		public const int ElementTypeIndex = 0;
		public const int ContentTypeIndex = 1;

		public const string ElementTypeUri = "http://www.w3.org/2001/04/xmlenc#Element";
        public const string ContentTypeUri = "http://www.w3.org/2001/04/xmlenc#Content";

        public const string ListSeparator = ",";

		public const int FlagClear = 0;
		public const int FlagSet = 1;

		public const int Phase0 = 0;
		public const int Phase1 = 1;
		public const int Phase2 = 2;
		public const int Phase3 = 3;

		public const int Level0 = 0;
		public const int Level1 = 1;
		public const int Level2 = 2;

		public const int ZeroValue = 0;
		public const int Bound01 = 100;
		public const int Bound02 = 5;
		public const int Threshold18 = 95;
		public const int Threshold06 = 45;
		public const int Threshold07 = 50;
		public const int Bound05 = 70;
		public const int Bound06 = 75;
		public const int Threshold08 = 95;
		public const int Threshold01 = 0;
		public const int Threshold02 = 100;
		public const int Bound03 = 45;
		public const int Bound04 = 50;
		public const int Bound07 = 95;
		public const int Threshold03 = 40;
		public const int Threshold04 = 80;
		public const int Threshold05 = 5;
		public const int Threshold12 = 65;
		public const int Threshold13 = 70;
		public const int Threshold14 = 90;
		public const int Threshold10 = 30;
		public const int Threshold11 = 35;
		public const int Threshold09 = 10;
		public const int Threshold15 = 5;
		public const int Threshold16 = 70;
		public const int Threshold17 = 75;
		public const int Threshold19 = 5;
		public const int Threshold20 = 20;
		public const int Threshold21 = 25;
		public const int Threshold22 = 40;
		public const int Threshold23 = 45;
		public const int Threshold24 = 55;
		public const int Threshold25 = 60;
		public const int Threshold26 = 95;

		/// <summary>
		/// Both constructors leave Cursor null, and every method that calls into it checks for null
		/// first. Calls made before SetCursor therefore do nothing or return 0.
		/// </summary>
		protected internal IProcessor Cursor;
		/// <summary>
		/// MatchesText, FormatOne, FormatTwo, FormatWithInt, FormatThree, AppendText, TrimFrom,
		/// Substring and FindIndex all reuse this buffer. Each begins with Set, so no text carries
		/// over into a call, but each call overwrites what the previous one left.
		/// </summary>
		private TextBuffer scratchBuffer = new TextBuffer();
		protected internal TextBuffer OutputBuffer = new TextBuffer();
		protected internal TextBuffer PendingBuffer = new TextBuffer();

		/// <summary>
		/// Passes a null owner and a newly created object as the context to XmlNodeNavigator.
		/// </summary>
		public XmlAlgorithmMapper() : base(null, new object())
		{
			Cursor = null;
		}

		public XmlAlgorithmMapper(object owner, object context) : base(owner, context)
		{
			Cursor = null;
		}

		/// <summary>
		/// Compares uri with the eight known transform URIs in turn and writes the matching short
		/// name. A URI that matches none is copied into result unchanged, so unknown transforms
		/// pass through. For example, ExcC14NUri becomes EXC_C14N, while an unlisted URI stays as
		/// given.
		/// </summary>
		public void MapTransformUriToName(string uri, TextBuffer result)
		{
			if (TextEquals(uri, EnvelopedSignatureUri))
			{
				result.Set(EnvelopedName);
				return;
			}

			if (TextEquals(uri, Base64TransformUri))
			{
				result.Set(Base64Name);
				return;
			}

			if (TextEquals(uri, C14NUri))
			{
				result.Set(C14NName);
				return;
			}

			if (TextEquals(uri, C14NWithCommentsUri))
			{
				result.Set(C14NCommentsName);
				return;
			}

			if (TextEquals(uri, C14N11Uri))
			{
				result.Set(C14N11Name);
				return;
			}

			if (TextEquals(uri, C14N11WithCommentsUri))
			{
				result.Set(C14N11CommentsName);
				return;
			}

			if (TextEquals(uri, ExcC14NUri))
			{
				result.Set(ExcC14NName);
				return;
			}

			if (TextEquals(uri, ExcC14NWithCommentsUri))
			{
				result.Set(ExcC14NCommentsName);
				return;
			}

			result.Set(uri);
		}

		/// <summary>
		/// Only the five SHA URIs are recognised. Any other URI, Md5DigestUri included, leaves
		/// result with its earlier content, so a caller that needs to detect no match must clear or
		/// preset result first.
		/// </summary>
		public void MapDigestUriToName(string uri, TextBuffer result)
		{
			if (TextEquals(uri, Sha1DigestUri))
			{
				result.Set(Sha1Name);
				return;
			}

			if (TextEquals(uri, Sha224DigestUri))
			{
				result.Set(Sha224Name);
				return;
			}

			if (TextEquals(uri, Sha256DigestUri))
			{
				result.Set(Sha256Name);
				return;
			}

			if (TextEquals(uri, Sha384DigestUri))
			{
				result.Set(Sha384Name);
				return;
			}

			if (TextEquals(uri, Sha512DigestUri))
			{
				result.Set(Sha512Name);
			}
		}

		/// <summary>
		/// Maps each MGF1 URI to the plain digest name; for example, Mgf1Sha256Uri gives SHA256. An
		/// unknown URI leaves result untouched. MapDigestNameToMgfUri goes the other way.
		/// </summary>
		public void MapMgfUriToName(string uri, TextBuffer result)
		{
			if (TextEquals(uri, Mgf1Sha1Uri))
			{
				result.Set(Sha1Name);
				return;
			}

			if (TextEquals(uri, Mgf1Sha224Uri))
			{
				result.Set(Sha224Name);
				return;
			}

			if (TextEquals(uri, Mgf1Sha256Uri))
			{
				result.Set(Sha256Name);
				return;
			}

			if (TextEquals(uri, Mgf1Sha384Uri))
			{
				result.Set(Sha384Name);
				return;
			}

			if (TextEquals(uri, Mgf1Sha512Uri))
			{
				result.Set(Sha512Name);
			}
		}

		/// <summary>
		/// Handles the six canonicalisation URIs like MapTransformUriToName but without the
		/// pass-through. The enveloped URI, the base64 URI and unknown URIs all leave result
		/// unchanged.
		/// </summary>
		public void MapC14NUriToName(string uri, TextBuffer result)
		{
			if (TextEquals(uri, C14NUri))
			{
				result.Set(C14NName);
				return;
			}

			if (TextEquals(uri, C14NWithCommentsUri))
			{
				result.Set(C14NCommentsName);
				return;
			}

			if (TextEquals(uri, C14N11Uri))
			{
				result.Set(C14N11Name);
				return;
			}

			if (TextEquals(uri, C14N11WithCommentsUri))
			{
				result.Set(C14N11CommentsName);
				return;
			}

			if (TextEquals(uri, ExcC14NUri))
			{
				result.Set(ExcC14NName);
				return;
			}

			if (TextEquals(uri, ExcC14NWithCommentsUri))
			{
				result.Set(ExcC14NCommentsName);
			}
		}

		/// <summary>
		/// Recognises only RSA-SHA1, RSA-SHA256, DSA-SHA1 and HMAC-SHA1. The RSA SHA-224, SHA-384,
		/// SHA-512 and MD5 URIs that MapDigestNameToSignatureUri can produce leave result unchanged
		/// here.
		/// </summary>
		public void MapSignatureUriToName(string uri, TextBuffer result)
		{
			if (TextEquals(uri, RsaSha1SignatureUri))
			{
				result.Set(RsaSha1Name);
				return;
			}

			if (TextEquals(uri, RsaSha256SignatureUri))
			{
				result.Set(RsaSha256Name);
				return;
			}

			if (TextEquals(uri, DsaSha1SignatureUri))
			{
				result.Set(DsaSha1Name);
				return;
			}

			if (TextEquals(uri, HmacSha1SignatureUri))
			{
				result.Set(HmacSha1Name);
			}
		}

		/// <summary>
		/// Reverses MapTransformUriToName for the eight known names. An unmatched name is copied
		/// into result as it is, so a known URI or name survives a round trip through both methods.
		/// </summary>
		public void MapTransformNameToUri(string name, TextBuffer result)
		{
			if (TextEquals(name, EnvelopedName))
			{
				result.Set(EnvelopedSignatureUri);
				return;
			}

			if (TextEquals(name, Base64Name))
			{
				result.Set(Base64TransformUri);
				return;
			}

			if (TextEquals(name, C14NName))
			{
				result.Set(C14NUri);
				return;
			}

			if (TextEquals(name, C14NCommentsName))
			{
				result.Set(C14NWithCommentsUri);
				return;
			}

			if (TextEquals(name, C14N11Name))
			{
				result.Set(C14N11Uri);
				return;
			}

			if (TextEquals(name, C14N11CommentsName))
			{
				result.Set(C14N11WithCommentsUri);
				return;
			}

			if (TextEquals(name, ExcC14NName))
			{
				result.Set(ExcC14NUri);
				return;
			}

			if (TextEquals(name, ExcC14NCommentsName))
			{
				result.Set(ExcC14NWithCommentsUri);
				return;
			}

			result.Set(name);
		}

		/// <summary>
		/// Covers the five SHA names and MD5; an unknown name leaves result unchanged.
		/// </summary>
		public void MapDigestNameToUri(string name, TextBuffer result)
		{
			if (TextEquals(name, Sha1Name))
			{
				result.Set(Sha1DigestUri);
				return;
			}

			if (TextEquals(name, Sha224Name))
			{
				result.Set(Sha224DigestUri);
				return;
			}

			if (TextEquals(name, Sha256Name))
			{
				result.Set(Sha256DigestUri);
				return;
			}

			if (TextEquals(name, Sha384Name))
			{
				result.Set(Sha384DigestUri);
				return;
			}

			if (TextEquals(name, Sha512Name))
			{
				result.Set(Sha512DigestUri);
				return;
			}

			if (TextEquals(name, Md5Name))
			{
				result.Set(Md5DigestUri);
			}
		}

		/// <summary>
		/// Picks the RSA signature URI that uses the named digest; for example, SHA384 gives
		/// RsaSha384SignatureUri. Unknown names leave result unchanged, and this method never
		/// produces a DSA or HMAC URI.
		/// </summary>
		public void MapDigestNameToSignatureUri(string name, TextBuffer result)
		{
			if (TextEquals(name, Sha1Name))
			{
				result.Set(RsaSha1SignatureUri);
				return;
			}

			if (TextEquals(name, Sha224Name))
			{
				result.Set(RsaSha224SignatureUri);
				return;
			}

			if (TextEquals(name, Sha256Name))
			{
				result.Set(RsaSha256SignatureUri);
				return;
			}

			if (TextEquals(name, Sha384Name))
			{
				result.Set(RsaSha384SignatureUri);
				return;
			}

			if (TextEquals(name, Sha512Name))
			{
				result.Set(RsaSha512SignatureUri);
				return;
			}

			if (TextEquals(name, Md5Name))
			{
				result.Set(RsaMd5SignatureUri);
			}
		}

		/// <summary>
		/// Does for canonicalisation names only what MapTransformNameToUri does, with no
		/// pass-through for unmatched names.
		/// </summary>
		public void MapC14NNameToUri(string name, TextBuffer result)
		{
			if (TextEquals(name, C14NName))
			{
				result.Set(C14NUri);
				return;
			}

			if (TextEquals(name, C14NCommentsName))
			{
				result.Set(C14NWithCommentsUri);
				return;
			}

			if (TextEquals(name, C14N11Name))
			{
				result.Set(C14N11Uri);
				return;
			}

			if (TextEquals(name, C14N11CommentsName))
			{
				result.Set(C14N11WithCommentsUri);
				return;
			}

			if (TextEquals(name, ExcC14NName))
			{
				result.Set(ExcC14NUri);
				return;
			}

			if (TextEquals(name, ExcC14NCommentsName))
			{
				result.Set(ExcC14NWithCommentsUri);
			}
		}

		/// <summary>
		/// Reverses MapSignatureUriToName for the same four names; any other name leaves result
		/// unchanged.
		/// </summary>
		public void MapSignatureNameToUri(string name, TextBuffer result)
		{
			if (TextEquals(name, RsaSha1Name))
			{
				result.Set(RsaSha1SignatureUri);
				return;
			}

			if (TextEquals(name, RsaSha256Name))
			{
				result.Set(RsaSha256SignatureUri);
				return;
			}

			if (TextEquals(name, DsaSha1Name))
			{
				result.Set(DsaSha1SignatureUri);
				return;
			}

			if (TextEquals(name, HmacSha1Name))
			{
				result.Set(HmacSha1SignatureUri);
			}
		}

		/// <summary>
		/// Returns 0 both for C14N and for any unrecognised name, so a result of 0 cannot tell them
		/// apart. Example: C14N11_COMMENTS gives 3, and GetC14NNameByIndex turns 3 back into
		/// C14N11_COMMENTS.
		/// </summary>
		public int GetC14NIndex(string name)
		{
			if (TextEquals(name, C14NName))
			{
				return 0;
			}

			if (TextEquals(name, C14NCommentsName))
			{
				return 1;
			}

			if (TextEquals(name, C14N11Name))
			{
				return 2;
			}

			if (TextEquals(name, C14N11CommentsName))
			{
				return 3;
			}

			if (TextEquals(name, ExcC14NName))
			{
				return 4;
			}

			if (TextEquals(name, ExcC14NCommentsName))
			{
				return 5;
			}

			return 0;
		}

		/// <summary>
		/// Any index outside 0 to 5, negative or too large, falls back to C14N, which mirrors the
		/// default of GetC14NIndex.
		/// </summary>
		public void GetC14NNameByIndex(int index, TextBuffer result)
		{
			if (index == 0)
			{
				result.Set(C14NName);
				return;
			}

			if (index == 1)
			{
				result.Set(C14NCommentsName);
				return;
			}

			if (index == 2)
			{
				result.Set(C14N11Name);
				return;
			}

			if (index == 3)
			{
				result.Set(C14N11CommentsName);
				return;
			}

			if (index == 4)
			{
				result.Set(ExcC14NName);
				return;
			}

			if (index == 5)
			{
				result.Set(ExcC14NCommentsName);
				return;
			}

			result.Set(C14NName);
		}

		/// <summary>
		/// Static, so it is called without an instance. SHA1 has no branch of its own and is served
		/// by the final fallback, so SHA1, MD5 and any unknown name all give Mgf1Sha1Uri.
		/// </summary>
		public static void MapDigestNameToMgfUri(string name, TextBuffer result)
		{
			if (TextEquals(name, Sha224Name))
			{
				result.Set(Mgf1Sha224Uri);
				return;
			}

			if (TextEquals(name, Sha256Name))
			{
				result.Set(Mgf1Sha256Uri);
				return;
			}

			if (TextEquals(name, Sha384Name))
			{
				result.Set(Mgf1Sha384Uri);
				return;
			}

			if (TextEquals(name, Sha512Name))
			{
				result.Set(Mgf1Sha512Uri);
				return;
			}

			result.Set(Mgf1Sha1Uri);
		}

		/// <summary>
		/// Returns a string instead of filling a buffer. CBC and GCM URIs map to different names,
		/// such as AES128 and AES128GCM. Any unknown URI, an RSA key transport URI included, yields
		/// 3DES, the same answer as TripleDesCbcUri.
		/// </summary>
		public string MapEncryptionUriToName(string uri)
		{
			if (TextEquals(uri, TripleDesCbcUri))
			{
				return TripleDesName;
			}

			if (TextEquals(uri, Aes128CbcUri))
			{
				return Aes128Name;
			}

			if (TextEquals(uri, Aes192CbcUri))
			{
				return Aes192Name;
			}

			if (TextEquals(uri, Aes256CbcUri))
			{
				return Aes256Name;
			}

			if (TextEquals(uri, DesCbcUri))
			{
				return DesName;
			}

			if (TextEquals(uri, Aes128GcmUri))
			{
				return Aes128GcmName;
			}

			if (TextEquals(uri, Aes192GcmUri))
			{
				return Aes192GcmName;
			}

			if (TextEquals(uri, Aes256GcmUri))
			{
				return Aes256GcmName;
			}

			return TripleDesName;
		}

		/// <summary>
		/// Reverses MapEncryptionUriToName for its eight names but has no fallback: an unknown name
		/// leaves result unchanged instead of choosing 3DES.
		/// </summary>
		public void MapEncryptionNameToUri(string name, TextBuffer result)
		{
			if (TextEquals(name, TripleDesName))
			{
				result.Set(TripleDesCbcUri);
				return;
			}

			if (TextEquals(name, Aes128Name))
			{
				result.Set(Aes128CbcUri);
				return;
			}

			if (TextEquals(name, Aes192Name))
			{
				result.Set(Aes192CbcUri);
				return;
			}

			if (TextEquals(name, Aes256Name))
			{
				result.Set(Aes256CbcUri);
				return;
			}

			if (TextEquals(name, Aes128GcmName))
			{
				result.Set(Aes128GcmUri);
				return;
			}

			if (TextEquals(name, Aes192GcmName))
			{
				result.Set(Aes192GcmUri);
				return;
			}

			if (TextEquals(name, Aes256GcmName))
			{
				result.Set(Aes256GcmUri);
				return;
			}

			if (TextEquals(name, DesName))
			{
				result.Set(DesCbcUri);
			}
		}

		/// <summary>
		/// Unknown URIs return 0, the same value as ElementTypeUri.
		/// </summary>
		public int GetElementTypeIndex(string uri)
		{
			if (TextEquals(uri, ElementTypeUri))
			{
				return 0;
			}

			if (TextEquals(uri, ContentTypeUri))
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Indexes other than 0 and 1 leave result unchanged; unlike GetC14NNameByIndex, this
		/// method has no fallback.
		/// </summary>
		public void GetElementTypeUri(int index, TextBuffer result)
		{
			if (index == 0)
			{
				result.Set(ElementTypeUri);
				return;
			}

			if (index == 1)
			{
				result.Set(ContentTypeUri);
			}
		}

		/// <summary>
		/// Any unknown name returns 0, so it cannot be told apart from SHA1.
		/// </summary>
		public int GetDigestIndex(string name)
		{
			if (TextEquals(name, Sha1Name))
			{
				return 0;
			}

			if (TextEquals(name, Sha224Name))
			{
				return 1;
			}

			if (TextEquals(name, Sha384Name))
			{
				return 3;
			}

			if (TextEquals(name, Sha256Name))
			{
				return 2;
			}

			if (TextEquals(name, Sha512Name))
			{
				return 4;
			}

			if (TextEquals(name, Md5Name))
			{
				return 7;
			}

			return 0;
		}

		/// <summary>
		/// Both outputs start as the full qualifiedName, and colon receives localName._ZCA(":"). A
		/// positive value passes colon + 1 to localName._7fb and (0, colon) to prefix._x0. Zero
		/// passes 1 to localName._7fb and clears prefix. A negative value only clears prefix, so
		/// localName stays equal to the whole input.
		/// </summary>
		public void SplitQualifiedName(string qualifiedName, TextBuffer prefix, TextBuffer localName)
		{
			localName.Set(qualifiedName);
			prefix.Set(qualifiedName);

			int colon = localName._ZCA(":");
			if (colon > 0)
			{
				localName._7fb(colon + 1);
				prefix._x0(0, colon);
				return;
			}

			if (colon == 0)
			{
				localName._7fb(1);
				prefix.Clear();
				return;
			}

			prefix.Clear();
		}

		/// <summary>
		/// Sets up a HeaderReader with text and separators and loops while _PnB() is true. Each
		/// value from _IBA() is put into token and trimmed at its start. Only values whose
		/// ByteLength is still above zero go to tokens._BfA, so empty ones are dropped.
		/// </summary>
		public void SplitTokens(string text, string separators, StringList tokens)
		{
			TextBuffer token = new TextBuffer();
			HeaderReader reader = new HeaderReader();

			tokens._pDb();
			reader._uo(text, separators);
			while (reader._PnB())
			{
				token.Set(reader._IBA());
				token.TrimStart();
				if (token.ByteLength() > 0)
				{
					tokens._BfA(token.ToText());
				}
			}
		}

		/// <summary>
		/// Runs the same loop as SplitTokens, except that reader._5K(false) is called before
		/// reading and there is no length test, so empty values are added as well.
		/// </summary>
		public void SplitTokensKeepEmpty(string text, string separators, StringList tokens)
		{
			TextBuffer token = new TextBuffer();
			HeaderReader reader = new HeaderReader();

			tokens._pDb();
			reader._uo(text, separators);
			reader._5K(false);

			while (reader._PnB())
			{
				token.Set(reader._IBA());
				token.TrimStart();
				tokens._BfA(token.ToText());
			}
		}

		/// <summary>
		/// Clears result, then appends each tokens._X6A(i) and puts the separator only before items
		/// after the first. If _lBb() is 3 and the values are a, b and c with ",", the result is
		/// a,b,c; a count of 0 leaves result empty.
		/// </summary>
		public void JoinTokens(StringList tokens, string separator, TextBuffer result)
		{
			result.Clear();
			for (int i = 0; i < tokens._lBb(); i++)
			{
				if (i > 0)
				{
					result.Append(separator);
				}

				result.Append(tokens._X6A(i));
			}
		}

		/// <summary>
		/// Static, and it builds its own TextBuffer on every call, so it shares no state. That lets
		/// the static MapDigestNameToMgfUri and IsRsaOaepUri use it as well as the instance
		/// mappers. The comparison itself is done by buffer._yVb(other).
		/// </summary>
		public static bool TextEquals(string text, string other)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Set(text);
			return buffer._yVb(other);
		}

		public bool ContainsText(string text, string other)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Set(text);
			return buffer.EqualsIgnoreCase(other);
		}

		/// <summary>
		/// Runs a StartsWith test through the shared scratchBuffer, unlike TextEquals, which uses a
		/// fresh buffer.
		/// </summary>
		public bool MatchesText(string text, string other)
		{
			scratchBuffer.Set(text);
			return scratchBuffer.StartsWith(other);
		}

		/// <summary>
		/// The placeholder is replaced with Replace on scratchBuffer, not with string.Format, so
		/// only the literal {0} is substituted.
		/// </summary>
		public string FormatOne(string format, string arg0)
		{
			scratchBuffer.Set(format);
			scratchBuffer.Replace("{0}", arg0);
			return scratchBuffer.ToText();
		}

		/// <summary>
		/// {0} is replaced before {1}, so if arg0 itself contains "{1}", the second Replace also
		/// acts on that inserted text.
		/// </summary>
		public string FormatTwo(string format, string arg0, string arg1)
		{
			scratchBuffer.Set(format);
			scratchBuffer.Replace("{0}", arg0);
			scratchBuffer.Replace("{1}", arg1);
			return scratchBuffer.ToText();
		}

		/// <summary>
		/// The integer is formatted in its own local TextBuffer so that building it does not
		/// disturb scratchBuffer. The placeholders are then replaced in the order {0}, {1}, {2}.
		/// </summary>
		public string FormatWithInt(string format, string arg0, string arg1, int arg2)
		{
			TextBuffer number = new TextBuffer();
			number.AppendNumber(arg2);

			scratchBuffer.Set(format);
			scratchBuffer.Replace("{0}", arg0);
			scratchBuffer.Replace("{1}", arg1);
			scratchBuffer.Replace("{2}", number.ToText());

			return scratchBuffer.ToText();
		}

		/// <summary>
		/// Uses the same order as FormatWithInt, but the third argument is already text.
		/// </summary>
		public string FormatThree(string format, string arg0, string arg1, string arg2)
		{
			scratchBuffer.Set(format);
			scratchBuffer.Replace("{0}", arg0);
			scratchBuffer.Replace("{1}", arg1);
			scratchBuffer.Replace("{2}", arg2);

			return scratchBuffer.ToText();
		}

		public string AppendText(string text, string suffix)
		{
			scratchBuffer.Set(text);
			scratchBuffer.Append(suffix);

			return scratchBuffer.ToText();
		}

		/// <summary>
		/// A start at or beyond ByteLength takes the clearing branch and never reaches _7fb. For
		/// example, text of length 5 with start 5 returns the text of an emptied buffer.
		/// </summary>
		public string TrimFrom(string text, int start)
		{
			scratchBuffer.Set(text);
			if (start >= scratchBuffer.ByteLength())
			{
				scratchBuffer.Clear();
				return scratchBuffer.ToText();
			}

			scratchBuffer._7fb(start);
			return scratchBuffer.ToText();
		}

		/// <summary>
		/// start and length are passed to scratchBuffer._x0 exactly as given.
		/// </summary>
		public string Substring(string text, int start, int length)
		{
			scratchBuffer.Set(text);
			scratchBuffer._x0(start, length);

			return scratchBuffer.ToText();
		}

		/// <summary>
		/// Formats the number in a local buffer and then hands it to FormatOne, which does its work
		/// in scratchBuffer.
		/// </summary>
		public string FormatInt(string format, int value)
		{
			TextBuffer number = new TextBuffer();
			number.AppendNumber(value);
			return FormatOne(format, number.ToText());
		}

		/// <summary>
		/// The result of scratchBuffer._5L with the given start is returned unchanged.
		/// </summary>
		public int FindIndex(string text, string search, int start)
		{
			scratchBuffer.Set(text);
			return scratchBuffer._5L(search, start);
		}

		/// <summary>
		/// Matches the xmlenc rsa-oaep-mgf1p URI or the xmlenc11 rsa-oaep URI; it is static so that
		/// it can be called without an instance.
		/// </summary>
		public static bool IsRsaOaepUri(string uri)
		{
			return TextEquals(uri, RsaOaepMgf1pUri) || TextEquals(uri, RsaOaepUri);
		}

		public IProcessor GetCursor()
		{
			return Cursor;
		}

		public void SetCursor(IProcessor cursor)
		{
			Cursor = cursor;
		}

		/// <summary>
		/// Passes message and level to Cursor._1jc; when no cursor is set, the message is dropped.
		/// </summary>
		public void NotifyCursorEvent(string message, int level)
		{
			if (Cursor != null)
			{
				Cursor._1jc(message, level);
			}
		}

		/// <summary>
		/// NotifyInfo, NotifyWarning and NotifyError fix the level at 1, 2 and 3 respectively.
		/// </summary>
		public void NotifyInfo(string message)
		{
			NotifyCursorEvent(message, 1);
		}

		public void NotifyWarning(string message)
		{
			NotifyCursorEvent(message, 2);
		}

		public void NotifyError(string message)
		{
			NotifyCursorEvent(message, 3);
		}

		/// <summary>
		/// This setter and SetCursorLength do nothing while Cursor is null.
		/// </summary>
		public void SetCursorOffset(int offset)
		{
			if (Cursor != null)
			{
				Cursor._lr(offset);
			}
		}

		public void SetCursorLength(int length)
		{
			if (Cursor != null)
			{
				Cursor._svb(length);
			}
		}

		/// <summary>
		/// Returns 0 when no cursor is set, so a result of 0 does not by itself show that a cursor
		/// exists.
		/// </summary>
		public int GetCursorOffset()
		{
			if (Cursor != null)
			{
				return Cursor._OgA();
			}

			return 0;
		}

		public int GetCursorLength()
		{
			if (Cursor != null)
			{
				return Cursor._TK();
			}

			return 0;
		}

		/// <summary>
		/// Passes flags to _WV as it is, together with first and second, only when a cursor exists.
		/// </summary>
		public void ApplyFlags(int first, int second, bool[] flags)
		{
			if (Cursor != null)
			{
				Cursor._WV(first, second, flags);
			}
		}

		/// <summary>
		/// Allocates a new two-element flags array on every call. It passes the cursor's own _7g(),
		/// _OgA() and _TK() values, the last two being what GetCursorOffset and GetCursorLength
		/// return, before first and second.
		/// </summary>
		public void RecordStep(int first, int second)
		{
			if (Cursor != null)
			{
				bool[] flags = new bool[2];
				Cursor._Ji(Cursor._7g(), Cursor._OgA(), Cursor._TK(), first, second, flags);
			}
		}

		/// <summary>
		/// Works like RecordStep but uses the caller's offset and length in place of the cursor's
		/// own values.
		/// </summary>
		public void RecordStepAt(int offset, int length, int first, int second)
		{
			if (Cursor != null)
			{
				bool[] flags = new bool[2];
				Cursor._Ji(Cursor._7g(), offset, length, first, second, flags);
			}
		}

		/// <summary>
		/// _7g() is read twice: once to compute the value passed to _GCB, and again after that
		/// call. So _arb receives the value as it stands after _GCB has run.
		/// </summary>
		public void SeekAndApply(long delta, int mode)
		{
			if (Cursor != null)
			{
				bool[] flags = new bool[2];
				Cursor._GCB(Cursor._7g() + delta);
				Cursor._arb(Cursor._7g(), mode, flags);
			}
		}

		/// <summary>
		/// Does nothing unless navigator._zBB(path) is true; result then keeps its earlier content.
		/// When the test passes, _lGC(path) is called before the read, and attribute is passed to
		/// _Trc together with true.
		/// </summary>
		public void ReadAttributeText(XmlNodeNavigator navigator, string path, string attribute, TextBuffer result)
		{
			if (navigator._zBB(path))
			{
				navigator._lGC(path);
				result.Set(navigator._Trc(attribute, true));
			}
		}

		/// <summary>
		/// Uses the same guard and call order as ReadAttributeText but takes its value from _X2().
		/// </summary>
		public void ReadAttributeValue(XmlNodeNavigator navigator, string path, TextBuffer result)
		{
			if (navigator._zBB(path))
			{
				navigator._lGC(path);
				result.Set(navigator._X2());
			}
		}

		/// <summary>
		/// Uses the same guard and call order as ReadAttributeText but takes its value from _BQc().
		/// </summary>
		public void ReadAttributeContent(XmlNodeNavigator navigator, string path, TextBuffer result)
		{
			if (navigator._zBB(path))
			{
				navigator._lGC(path);
				result.Set(navigator._BQc());
			}
		}

		/// <summary>
		/// If buffer._kDC() equals token, the buffer is cleared; otherwise token is passed to
		/// buffer._orc.
		/// </summary>
		public void MatchOrSkipToken(ByteBuffer buffer, int token)
		{
			if (buffer._kDC() == token)
			{
				buffer.Clear();
				return;
			}

			buffer._orc(token);
		}

		/// <summary>
		/// True when any of the three values returned by data has a nonzero Length. Evaluation
		/// stops at the first nonempty one, so the later getters are not called in that case.
		/// </summary>
		public bool HasAnyAlgorithmInfo(CertificateData data)
		{
			return data._6Cb().Length > 0 || data._Xyc().Length != 0 || data._JrA().Length > 0;
		}

		/// <summary>
		/// Creates a FileHandle through FileHandle._tUb and takes its path from _aBC(). It calls
		/// _AGb on the handle and only then sets result to the path, replacing anything result
		/// held.
		/// </summary>
		public void AppendTempFilePath(TextBuffer result)
		{
			FileHandle file = FileHandle._tUb("ipw", "tmp");
			string path = file._aBC();
			file._AGb();
			result.Set(path);
		}

		/// <summary>
		/// A null or empty path returns at once. Otherwise any exception thrown while creating the
		/// handle or calling _AGb is caught and ignored, so such failures are not passed on to the
		/// caller.
		/// </summary>
		public void DeleteTempFile(string path)
		{
			if (path == null || path.Length == 0)
			{
				return;
			}

			try
			{
				FileHandle file = new FileHandle(path);
				file._AGb();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Uses the same guard and call order as the Read methods, but passes _X2() to output._i1c
		/// instead of setting a TextBuffer.
		/// </summary>
		public void WriteAttributeText(XmlNodeNavigator navigator, string path, ByteBuffer output)
		{
			if (navigator._zBB(path))
			{
				navigator._lGC(path);
				output._i1c(navigator._X2());
			}
		}

		/// <summary>
		/// Uses the same guard and call order as WriteAttributeText, but the value passed to
		/// output._i1c comes from _BQc().
		/// </summary>
		public void WriteAttributeContent(XmlNodeNavigator navigator, string path, ByteBuffer output)
		{
			if (navigator._zBB(path))
			{
				navigator._lGC(path);
				output._i1c(navigator._BQc());
			}
		}
	}
}
