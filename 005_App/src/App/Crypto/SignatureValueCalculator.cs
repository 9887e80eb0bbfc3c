/*
 * Computes the SignatureValue for a SignedInfo. It canonicalizes the given XML through a
 * TransformPipe and takes the UTF-8 bytes of the result. It signs those bytes with RSA, DSA or
 * HMAC, chosen by the signature method name, and writes the Base64 form into signatureValue.
 */
namespace App.Crypto
{
	/* Signer. */
	internal class SignatureValueCalculator : XmlAlgorithmMapper
	{
		private const int AlgorithmNone = -1;
		private const int AlgorithmRsa = 0;
		private const int AlgorithmDsa = 1;
		private const int AlgorithmHmac = 2;

		public void ComputeSignatureValue(string asSignedInfo, string asPrefix, bool pNormalized, bool pInclusiveNamespacesPresent, string asSignatureMethod, CertificateData pCert, ByteBuffer hmacKey, TextBuffer signatureValue)
		{
			TextBuffer xmlsig = new TextBuffer();
			RsaStream rsa = new RsaStream(null, new object());
			DsaSignatureTransform dsa = new DsaSignatureTransform(null, new object());
			TransformPipe sb = new TransformPipe();
			// Every accepted method sets this; only the throwing path leaves it unset.
			int nAlgorithm = -1;

			NotifyWarning("Starting to calculate signature value.");
			NotifyWarning(FormatOne("Signature method: {0}", (asSignatureMethod)));

			sb.SetCursor(GetCursor());
			// asPrefix names the canonicalization method, and "SignedInfo" is passed as its
			// option.
			sb.AddCanonicalizerDefault(asPrefix, "SignedInfo", pNormalized, pInclusiveNamespacesPresent, "");
			sb.ProcessInputData(asSignedInfo, true);

			xmlsig.Set(sb.GetOutput());

			// RSA-SHA256 and RSA-SHA1 differ only in the digest id given to RsaStream. An
			// unsupported method throws before any key is used.
			if (XmlAlgorithmMapper.TextEquals(asSignatureMethod, RsaSha256Name))
			{
				rsa.SetDigestId(2);
				nAlgorithm = AlgorithmRsa;
			}
			else if (XmlAlgorithmMapper.TextEquals(asSignatureMethod, RsaSha1Name))
			{
				rsa.SetDigestId(0);
				nAlgorithm = AlgorithmRsa;
			}
			else if (XmlAlgorithmMapper.TextEquals(asSignatureMethod, DsaSha1Name))
			{
				dsa.SetHashAlgorithmId(0);
				nAlgorithm = AlgorithmDsa;
			}
			else if (XmlAlgorithmMapper.TextEquals(asSignatureMethod, HmacSha1Name))
			{
				nAlgorithm = AlgorithmHmac;
			}
			else
			{
				throw new EngineException(ReservedCode602, FormatOne("Signature algorithm '{0}' is not supported.", asSignatureMethod));
			}

			byte[] aBhash = ByteArrayHelper.GetUtf8Bytes(xmlsig.GetText());

			if (nAlgorithm == AlgorithmRsa)
			{
				// RSA and DSA take the key from the certificate. HMAC uses hmacKey, which is
				// applied only when it is non-empty.
				rsa.SetPrivateKeyCertificate(pCert);
				rsa.SetInputData(aBhash);
				rsa.SignHash();
				signatureValue.Set((ByteArrayHelper.GetString(ByteArrayHelper.Base64Encode(rsa.GetSignature(), false))));
			}
			else if (nAlgorithm == AlgorithmDsa)
			{
				dsa.SetKeyCertificate(pCert);
				dsa.SetInputBytes(aBhash);
				dsa.ComputeHash();
				signatureValue.Set((ByteArrayHelper.GetString(ByteArrayHelper.Base64Encode(dsa.GetSignatureValue(), false))));
			}
			else if (nAlgorithm == AlgorithmHmac)
			{
				HashStream hmac = new HashStream(null, new object());
				hmac.SetEncrypting(false);
				hmac.SetAlgorithm(11);
				hmac.SetInputBytes(aBhash);
				if (hmacKey.Length() > 0)
					hmac.SetHmacKey(hmacKey.GetBytes());

				hmac.ProcessStream();
				signatureValue.Set((ByteArrayHelper.GetString(ByteArrayHelper.Base64Encode(hmac.GetOutputBytes(), false))));
			}

			NotifyWarning(FormatOne("Signature value: {0}", (signatureValue.GetText())));

		}

	}
}
