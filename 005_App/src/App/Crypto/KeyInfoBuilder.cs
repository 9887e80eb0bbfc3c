/*
 * Holds the parts of an XML-DSig KeyInfo element as text buffers. ParseKeyInfo fills them from
 * parsed XML, and WriteKeyInfo turns them back into markup. ParseKeyInfo loads the XML and copies
 * the Id, KeyName, RetrievalMethod, X509Data, KeyValue, certificate and transform values into the
 * public fields. It can also hand the key material to a CertificateData. WriteKeyInfo emits
 * CachedKeyInfo verbatim when it is set and otherwise assembles the element from the fields, so
 * callers may prepare either form before writing.
 */
using System;

namespace App.Crypto
{
	internal class KeyInfoBuilder : XmlAlgorithmMapper
	{
		/// <summary>
		/// Set true only after key material was loaded into the certificate passed to ParseKeyInfo.
		/// Set false on a failed load, or on a missing key when one is required. Otherwise it keeps
		/// its previous value.
		/// </summary>
		public bool HasCertificate;
		public TextBuffer KeyInfoId = new TextBuffer();
		public TextBuffer KeyName = new TextBuffer();
		public TextBuffer KeyValue = new TextBuffer();
		public TextBuffer X509Data = new TextBuffer();
		public TextBuffer RetrievalType = new TextBuffer();
		public TextBuffer RetrievalUri = new TextBuffer();
		/// <summary>
		/// Comma-separated transform names in document order; ParseKeyInfo appends to it and
		/// WriteKeyInfo splits it back into Transform elements.
		/// </summary>
		public TextBuffer TransformAlgorithms = new TextBuffer();
		/// <summary>
		/// When non-empty, WriteKeyInfo writes this text in place of building the element from the
		/// other fields.
		/// </summary>
		public TextBuffer CachedKeyInfo = new TextBuffer();
		public TextBuffer CustomContent = new TextBuffer();
		public StringList Certificates = new StringList();

		public KeyInfoBuilder()
		{
			Reset();
		}

		/**
		 * Resets all element data.
		 */
		public override void Reset()
		{
			KeyInfoId.Clear();
			KeyName.Clear();
			KeyValue.Clear();
			X509Data.Clear();
			RetrievalType.Clear();
			RetrievalUri.Clear();
			TransformAlgorithms.Clear();
			CachedKeyInfo.Clear();
			Certificates.Clear();
			HasCertificate = false;
		}

		/**
		 * Reads the KeyInfo element from the XML.
		 */
		public void ParseKeyInfo(ProcessorSettings processor, XmlNodeNavigator navigator, string xml, string basePath, CertificateData certificate, bool requireKey)
		{

			NotifyWarning("Parsing KeyInfo element:");
			NotifyWarning(xml);

			navigator.SetBuildDom(true);
			navigator.LoadXml(xml);
			// PGPData is refused outright, before any field is filled.
			if (navigator.Exists((FormatTwo("{0}{1}", basePath, "/KeyInfo/PGPData"))))
			{
				throw new EngineException(ReservedCode602, "PGPData format is not supported.");
			}

			/** Id **/
			ReadAttributeText(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo")), "Id", KeyInfoId);

			/** KeyName **/
			ReadAttributeValue(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo/KeyName")), KeyName);

			/** RetrievalMethod **/
			ReadAttributeText(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo/RetrievalMethod")), "URI", RetrievalUri);
			ReadAttributeText(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo/RetrievalMethod")), "Type", RetrievalType);

			/** X509Data **/
			ReadAttributeContent(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo/X509Data")), X509Data);

			/** KeyValue **/
			ReadAttributeContent(navigator, (FormatTwo("{0}{1}", basePath, "/KeyInfo/KeyValue")), KeyValue);
			// The content is wrapped only after it was read, so X509Data holds a full element.
			// WriteKeyInfo can append it as is, and it is also the text handed to the certificate
			// below.
			if (X509Data.Length() > 0)
			{
				X509Data.Set(FormatOne("<X509Data>{0}</X509Data>", X509Data.GetText()));
			}


			Certificates.Clear();
			// Certificates are read by 1-based XPath index until a position is missing; e.g. three
			// X509Certificate children give indexes 1, 2 and 3, and the failed check for [4] ends
			// the loop.
			string certificatePath = FormatTwo("{0}{1}", basePath, "/KeyInfo/X509Data/X509Certificate");
			if (navigator.Exists((certificatePath)))
			{
				int index = 1;
				certificatePath = FormatWithInt("{0}{1}[{2}]", basePath, "/KeyInfo/X509Data/X509Certificate", index);
				while (navigator.Exists((certificatePath)))
				{
					navigator.Select((certificatePath));
					Certificates.Add((navigator.GetValue()));
					index++;
					certificatePath = FormatWithInt("{0}{1}[{2}]", basePath, "/KeyInfo/X509Data/X509Certificate", index);
				}
			}

			/** Transforms **/
			int transformCount = -1;
			if (navigator.Exists(FormatTwo("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms")))
			{
				navigator.Select(FormatTwo("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
				transformCount = navigator.ChildCount();
			}

			int basePathLength;
			TextBuffer transformPath = new TextBuffer();
			transformPath.Set(FormatTwo("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
			// Saving the base length lets each iteration cut the path back and append only the
			// child index, e.g. the base followed by "/[2]" for the second child.
			basePathLength = transformPath.Length();

			for (int i = 0; i < transformCount; i++)
			{
				transformPath.SetLength(basePathLength);
				transformPath.Append(FormatInt("/[{0}]", i + 1));
				navigator.Select(transformPath.GetText());

				string myAlgorithm = navigator.GetAttribute("Algorithm");

				TextBuffer transformName = new TextBuffer();
				MapTransformUriToName(myAlgorithm, transformName);

				// A comma goes only between names, so two transforms a and b give "a,b" with no
				// leading comma.
				if (TransformAlgorithms.Length() > 0)
					TransformAlgorithms.Append(",");
				TransformAlgorithms.Append(transformName.GetText());
			}
			// Key material is loaded only when a certificate object is supplied, and X509Data is
			// chosen over KeyValue when both are present.
			if (certificate != null)
			{
				if (X509Data.Length() > 0 || KeyValue.Length() > 0)
				{
					TextBuffer check_data = new TextBuffer();
					if (X509Data.Length() > 0)
					{
						check_data.Append(X509Data.GetText());
					}
					else
					{
						check_data.Append(KeyValue.GetText());
					}
					try
					{
						certificate.SetEncoded((ByteArrayHelper.GetBytes(check_data.GetText())));
						certificate.SetStoreType(17);
						certificate.SetSubject("*");
					}
					catch (Exception ex)
					{
						// On a load failure the error goes to the processor if there is one,
						// HasCertificate is cleared and the method returns without throwing.
						if (processor != null)
						{
							processor.OnError(ReservedCode611, "Failed to parse certificate: " + EngineException.GetMessage(ex));
						}
						HasCertificate = false;
						return;
					}
					HasCertificate = true;
					return;
				}
				else
				{
					// Lacking X509Data and KeyValue is an error only when requireKey is set;
					// otherwise the method returns with HasCertificate untouched.
					if (requireKey)
					{
						if (processor != null)
						{
							processor.OnError(ReservedCode611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
						}
						HasCertificate = false;
						return;
					}
				}
			}
		}

		/**
		 * Creates the KeyInfo element.
		 */
		public void WriteKeyInfo(TextBuffer output, bool clearCached)
		{
			// The cached text is written and, with clearCached, dropped, so the next call builds
			// the element from the fields.
			if (CachedKeyInfo.Length() > 0)
			{
				output.AppendBuffer(CachedKeyInfo);

				if (clearCached)
				{
					CachedKeyInfo.Clear();
				}
				return;
			}

			TextBuffer openElement = new TextBuffer();
			TextBuffer closeElement = new TextBuffer();
			TextBuffer middleElement = new TextBuffer();

			// With an Id the opening tag goes into middleElement, so the element is always
			// written. Without one the tag sits in openElement, and the whole KeyInfo is skipped
			// when no child content was added.
			if (KeyInfoId.Length() > 0)
			{
				middleElement.Append(FormatTwo("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", XmlDsigNamespace, KeyInfoId.GetText()));
			}
			else
			{
				openElement.Append(FormatOne("<KeyInfo xmlns=\"{0}\">", XmlDsigNamespace));
			}

			if (KeyName.Length() > 0)
				middleElement.Append(FormatOne("<KeyName>{0}</KeyName>", KeyName.GetText()));

			if (KeyValue.Length() > 0)
				middleElement.Append(FormatOne("<KeyValue>{0}</KeyValue>", KeyValue.GetText()));

			// RetrievalMethod is written when any of URI, Type or transforms is set; it is
			// self-closing unless transforms follow.
			if (((((RetrievalUri.Length() > 0) || (RetrievalType.Length() > 0)) || (TransformAlgorithms.Length() > 0)))) {
				middleElement.Append("<RetrievalMethod");
				if (RetrievalUri.Length() > 0)
					middleElement.Append(FormatOne(" URI=\"{0}\"", RetrievalUri.GetText()));
				if (RetrievalType.Length() > 0)
					middleElement.Append(FormatOne(" Type=\"{0}\"", RetrievalType.GetText()));
				if (TransformAlgorithms.Length() > 0) {
					middleElement.Append(">");
					StringList transformArray = new StringList();
					SplitTokens(TransformAlgorithms.GetText(), ",", transformArray);
					if (transformArray.Count() > 0) {
						middleElement.Append("<Transforms>");
						for (int i = 0; i < transformArray.Count(); i++) {
							TextBuffer transformUri = new TextBuffer();
							// Transform names stored by ParseKeyInfo are mapped back to algorithm
							// URIs here.
							MapTransformNameToUri((transformArray.Get(i)), transformUri);
							middleElement.Append(FormatOne("<Transform Algorithm=\"{0}\"></Transform>", transformUri.GetText()));
						}

						middleElement.Append("</Transforms>");
					}
					middleElement.Append("</RetrievalMethod>");
				}
				else {
					middleElement.Append("/>");
				}
			}
			

			if (X509Data.Length() > 0)
				middleElement.Append(X509Data.GetText());

			if (CustomContent.Length() > 0)
				middleElement.Append(CustomContent.GetText());

			closeElement.Append("</KeyInfo>");

			if (middleElement.Length() > 0)
			{
				output.Append(openElement.GetText());
				output.Append(middleElement.GetText());
				output.Append(closeElement.GetText());
			}
		}
	}
}
