/*
 * Models an XML-DSig Signature element. ParseSignature reads SignatureXml into the Id,
 * canonicalization and signature methods, value, references and KeyInfo, and BuildSignatureXml
 * writes those fields back into SignatureXml. Algorithm URIs are turned into short names when
 * parsed and back into URIs when built, so the fields hold names between the two steps. References
 * are kept as XmlReference objects whose transforms and inclusive-namespace prefix lists are
 * comma-separated strings, with matching positions in the two lists.
 */
using SharedCore;

namespace App.Crypto
{
	/* Signature. */
	internal class SignatureElement : XmlAlgorithmMapper
	{
		/// <summary>
		/// Shared by GetChildName and BuildIndexedPath; each call replaces the text left by the
		/// previous one.
		/// </summary>
		private TextBuffer scratch = new TextBuffer();
		public TextBuffer SignatureId = new TextBuffer();
		public TextBuffer CanonicalizationMethod = new TextBuffer();
		public TextBuffer SignatureMethod = new TextBuffer();
		public TextBuffer SignatureValue = new TextBuffer();
		public TextBuffer SignatureXml = new TextBuffer();
		public TextBuffer InclusiveNamespacePrefixes = new TextBuffer();
		public ObjectList References = new ObjectList();
		public KeyInfoBuilder KeyInfo = new KeyInfoBuilder();


		public SignatureElement()
		{
			Reset();
		}

		/**
		 * Resets all element data.
		 */
		public override void Reset()
		{
			// A full reset clears KeyInfo as well.
			ResetFields(false);
		}

		/**
		 * Resets the element data (except for the reference element).
		 * This is called at the start of each signing operation.
		 */
		public void ResetFields(bool keepKeyInfo)
		{
			// Defaults are C14NName canonicalization and RsaSha1Name signing. With keepKeyInfo the
			// KeyInfo fields, including any cached KeyInfo text, survive the reset.
			SignatureId.Clear();
			CanonicalizationMethod.Set(C14NName);
			SignatureMethod.Set(RsaSha1Name);
			SignatureValue.Clear();
			SignatureXml.Clear();
			References.Clear();
			InclusiveNamespacePrefixes.Clear();
			if (!keepKeyInfo)
			{
				KeyInfo.Reset();
			}
		}

		/**
		 * Reads the signature element from the XML.
		 */
		public void ParseSignature(ProcessorSettings processor, CertificateData certificate)
		{
			XmlNodeNavigator navigator = new XmlNodeNavigator(null, new object());
			NotifyWarning("Parsing signature element:");
			NotifyWarning(SignatureXml.GetText());

			/** Open the document. **/
			navigator.SetBuildDom(true);
			// SignatureXml must hold the Signature markup before this call, and the paths below
			// expect Signature as the root.
			navigator.LoadXml(SignatureXml.GetText());

			/** ID **/
			ReadAttributeText(navigator, "/Signature", "Id", SignatureId);

			/** CanonicalizationMethod **/
			ReadAttributeText(navigator, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", CanonicalizationMethod);
			ReadAttributeText(navigator, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", InclusiveNamespacePrefixes);

			/** SignatureMethod **/
			ReadAttributeText(navigator, "/Signature/SignedInfo/SignatureMethod", "Algorithm", SignatureMethod);

			/** SignatureValue **/
			ReadAttributeValue(navigator, "/Signature/SignatureValue", SignatureValue);

			/** Reference(s) **/
			ParseReferences(navigator);

			/** De-normalize the canonicalization method. **/
			MapC14NUriToName(CanonicalizationMethod.GetText(), CanonicalizationMethod);

			/** Denormalize the signature method. **/
			MapSignatureUriToName(SignatureMethod.GetText(), SignatureMethod);


			NotifyWarning("Finished parsing signature element:");
			NotifyWarning(AppendText("SignatureId            =", SignatureId.GetText()));
			NotifyWarning(AppendText("CanonicalizationMethod =", CanonicalizationMethod.GetText()));
			NotifyWarning(AppendText("SignatureMethod        =", SignatureMethod.GetText()));
			NotifyWarning(AppendText("SignatureValue         =", SignatureValue.GetText()));

			DumpReferences();

			// A key is required unless the method is HMAC-SHA1. The navigator and XML are handed
			// over so KeyInfo is read relative to /Signature.
			KeyInfo.ParseKeyInfo(processor, navigator, SignatureXml.GetText(), "/Signature", certificate, !XmlAlgorithmMapper.TextEquals(SignatureMethod.GetText(), HmacSha1Name));

		}

		/**
		 * Generates the XML signature.
		 */
		public void BuildSignatureXml()
		{
			TextBuffer xml = new TextBuffer();
			TextBuffer idAttribute = new TextBuffer();
			TextBuffer canonicalizationUri = new TextBuffer();
			TextBuffer signatureMethodUri = new TextBuffer();
			TextBuffer keyInfo = new TextBuffer();

			if (SignatureId.Length() > 0)
			{
				idAttribute.Set(FormatOne("Id=\"{0}\" ", (SignatureId.GetText())));
			}

			MapC14NNameToUri(CanonicalizationMethod.GetText(), canonicalizationUri);
			MapSignatureNameToUri(SignatureMethod.GetText(), signatureMethodUri);

			// clearCached is true once a SignatureValue exists. A cached KeyInfo is therefore
			// reused by builds without a value and consumed by the build that includes it.
			KeyInfo.WriteKeyInfo(keyInfo, (SignatureValue.Length() > 0));

			xml.Append((FormatTwo("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.GetText(), XmlDsigNamespace)));
			xml.Append("<ds:SignedInfo>");
			xml.Append((FormatOne("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", canonicalizationUri.GetText())));
			xml.Append((FormatOne("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureMethodUri.GetText())));

			for (int i = 0; i < References.Count(); i++)
			{

				XmlReference reference = (XmlReference)(References.Get(i));

				StringList transforms = new StringList();
				StringList prefixLists = new StringList();
				TextBuffer algNormalized = new TextBuffer();

				SplitTokens(reference.GetCanonicalMethod(), ",", transforms);
				// Empty entries are kept so each prefix list stays at the position of its
				// transform; e.g. "p1," for two transforms gives ["p1", ""].
				SplitTokensKeepEmpty(reference.GetInclusiveNamespaces(), ",", prefixLists);

				for (int t = 0; t < transforms.Count(); t++)
				{
					TextBuffer transformUri = new TextBuffer();

					MapTransformNameToUri(transforms.Get(t), transformUri);
					transforms.SetAt(t, transformUri.GetText());
				}

				MapDigestNameToUri(reference.GetDigestMethod(), algNormalized);

				// An excluded reference uses its Id as the URI verbatim; otherwise "#" is
				// prefixed. A reference without an Id gets URI="".
				if (TextLength((reference.GetId())) > 0)
				{
					if (reference.IsExcluded())
						xml.Append((FormatOne("<ds:Reference URI=\"{0}\">", (reference.GetId()))));
					else
						xml.Append((FormatOne("<ds:Reference URI=\"#{0}\">", (reference.GetId()))));
				}
				else
				{
					xml.Append("<ds:Reference URI=\"\">");
				}
				xml.Append("<ds:Transforms>");

				// The enveloped-signature transform is always written first, and any copy of it in
				// the list is skipped below, so it appears once.
				xml.Append((FormatOne("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", EnvelopedSignatureUri)));
				for (int j = 0; j < transforms.Count(); j++) {
					if (!TextEquals(transforms.Get(j), EnvelopedSignatureUri)) {
						xml.Append((FormatOne("<ds:Transform Algorithm=\"{0}\">", (transforms.Get(j)))));
						// Prefix lists are written only when their count matches the transform
						// count. The trimmed copy decides whether to write one, but the untrimmed
						// value goes into PrefixList.
						if (transforms.Count() == prefixLists.Count()) {
							TextBuffer prefixList = new TextBuffer();
							prefixList.Set((prefixLists.Get(j)));
							prefixList.Trim();
							if (prefixList.Length() > 0) {
								xml.Append((FormatOne("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", (prefixLists.Get(j)))));
							}
						}
						xml.Append("</ds:Transform>");
					}
				}
				xml.Append("</ds:Transforms>");
				xml.Append((FormatOne("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", (algNormalized.GetText()))));
				xml.Append((FormatOne("<ds:DigestValue>{0}</ds:DigestValue>", (reference.GetDigestValue()))));
				xml.Append("</ds:Reference>");


			}

			xml.Append("</ds:SignedInfo>");
			xml.Append((FormatOne("<ds:SignatureValue>{0}</ds:SignatureValue>", (SignatureValue.GetText()))));
			xml.Append(keyInfo.GetText());
			xml.Append("</ds:Signature>");

			SignatureXml.Set(xml.GetText());

		}

		public void DumpReferences()
		{
			// Logs each reference's fields at warning level, numbering them from 0.
			NotifyWarning((FormatInt("{0} references in the signature:", (References.Count()))));
			for (int i = 0; i < References.Count(); i++)
			{
				XmlReference reference = (XmlReference)(References.Get(i));

				NotifyWarning((FormatInt("Reference {0}:", i)));
				NotifyWarning((AppendText("XMLElement      =", (reference.GetUri()))));
				NotifyWarning((AppendText("URI             =", (reference.GetId()))));
				NotifyWarning((AppendText("DigestAlgorithm =", (reference.GetDigestMethod()))));
				NotifyWarning((AppendText("DigestValue     =", (reference.GetDigestValue()))));
				NotifyWarning((AppendText("Transforms      =", (reference.GetCanonicalMethod()))));

			}
		}

		private void ParseReferences(XmlNodeNavigator navigator)
		{
			string signedInfoPath = "/Signature/SignedInfo";
			if (navigator.Exists(signedInfoPath))
			{
				navigator.Select(signedInfoPath);
				// i counts all SignedInfo children, so the 1-based path index matches the child
				// position even when other children come before a Reference.
				int childCount = navigator.ChildCount();
				int i = 0;
				while (i < childCount)
				{
					// The navigator is reselected on each iteration because the reads below move
					// it.
					navigator.Select(signedInfoPath);
					if (XmlAlgorithmMapper.TextEquals(GetChildName(navigator, i), "Reference"))
					{
						XmlReference reference = new XmlReference();
						TextBuffer referencePath = new TextBuffer();
						TextBuffer uri = new TextBuffer();
						TextBuffer digestMethod = new TextBuffer();
						TextBuffer digestValue = new TextBuffer();
						TextBuffer transforms = new TextBuffer();
						TextBuffer algorithm = new TextBuffer();
						TextBuffer prefixLists = new TextBuffer();
						TextBuffer prefixList = new TextBuffer();

						referencePath.Set((BuildIndexedPath(signedInfoPath, "/", i)));

						ReadAttributeText(navigator, (referencePath.GetText()), "URI", uri);
						ReadAttributeText(navigator, (AppendText(referencePath.GetText(), "/DigestMethod")), "Algorithm", digestMethod);
						ReadAttributeValue(navigator, (AppendText(referencePath.GetText(), "/DigestValue")), digestValue);
						MapDigestUriToName(digestMethod.GetText(), digestMethod);
						reference.SetId((uri.GetText()));
						reference.SetDigestMethod((digestMethod.GetText()));
						reference.SetDigestValue((digestValue.GetText()));
						string asTransform = AppendText(referencePath.GetText(), "/Transforms");
						if (navigator.Exists(asTransform))
						{
							navigator.Select(asTransform);
							int transformCount = navigator.ChildCount();
							int j = 0;
							while (j < transformCount)
							{
								navigator.Select(AppendText(referencePath.GetText(), "/Transforms"));
								if (TextEquals(GetChildName(navigator, j), "Transform"))
								{
									TextBuffer transformPath = new TextBuffer();
									transformPath.Set((BuildIndexedPath(referencePath.GetText(), "/Transforms/", j)));
									navigator.Select(transformPath.GetText());
									ReadAttributeText(navigator, (transformPath.GetText()), "Algorithm", algorithm);
									MapTransformUriToName(algorithm.GetText(), algorithm);
									// Commas are added to both lists together, so transform and
									// prefix positions stay aligned.
									if (j > 0)
									{
										transforms.Append(",");
										prefixLists.Append(",");
									}
									transforms.Append((algorithm.GetText()));
									transformPath.Append("/InclusiveNamespaces");
									// Cleared first, so a Transform without InclusiveNamespaces
									// contributes an empty entry.
									prefixList.Clear();
									ReadAttributeText(navigator, (transformPath.GetText()), "PrefixList", prefixList);
									prefixLists.Append((prefixList.GetText()));
								}
								j++;
							}
						}
						reference.SetInclusiveNamespaces((prefixLists.GetText()));
						reference.SetCanonicalMethod((transforms.GetText()));
						References.Add(reference);
					}
					i++;
				}

			}
		}

		private string GetChildName(XmlNodeNavigator navigator, int index)
		{
			XmlNodeItem item = (XmlNodeItem)(navigator.Children().Get(index));
			scratch.Set((item.GetName()));
			// Drops any namespace prefix; e.g. "ds:Reference" becomes "Reference".
			int colon = scratch.IndexOf(":");
			if (colon >= 0)
			{
				scratch.RemoveStart(colon + 1);
			}
			return scratch.GetText();
		}

		private string BuildIndexedPath(string path, string separator, int index)
		{
			scratch.Set(path);
			scratch.Append(separator);
			scratch.Append("[");
			// Converts the index to a 1-based XPath position; e.g. ("/Signature/SignedInfo", "/",
			// 0) gives "/Signature/SignedInfo/[1]".
			scratch.AppendInt(index + 1);
			scratch.Append("]");
			return scratch.GetText();
		}
	}
}
