/*
 * Streams an XML document through the filtered transform and inserts a computed Signature element
 * where a target XPath matches, sending all output to a separate XmlOutputTransform.
 * AppendSignature stores the signing inputs, sets the filter and runs Process, which calls
 * DispatchEvent for each document event. On the first match, GenerateSignature computes the
 * signature value with the in-scope namespaces and rebuilds the Signature XML. DispatchEvent then
 * emits it before or after the matching event. If nothing matched, AppendSignature throws once
 * processing ends.
 */
using System;

namespace App.Crypto
{
	/* Signature Appender. */
	internal class SignatureAppender : FilteredXmlTransform
	{
		private XmlOutputTransform outputTransform;
		private SignatureElement signatureElement;
		private CertificateData certificate;
		private bool xpathFound;
		private int position;
		private bool normalized;
		private bool inclusiveNamespacesPresent;
		private TextBuffer targetXPath = new TextBuffer();
		private ByteBuffer hmacKey = new ByteBuffer();


		public SignatureAppender() : base(null, new object())
		{
			xpathFound = false;
			normalized = false;
			inclusiveNamespacesPresent = true;
			hmacKey.Clear();
			position = 0;
		}

		/* *
		 * Searches for the xpath provided, and appends the signature element inside where it is found.
		 */
		public void AppendSignature(XmlOutputTransform output, string xpath, int insertPosition, bool isNormalized, bool hasInclusiveNamespaces, SignatureElement signature, CertificateData signingCertificate, ByteBuffer key)
		{
			outputTransform = output;
			certificate = signingCertificate;
			signatureElement = signature;
			xpathFound = false;

			position = insertPosition;
			normalized = isNormalized;
			inclusiveNamespacesPresent = hasInclusiveNamespaces;

			// The key bytes are copied into this object's own buffer before processing starts.
			hmacKey.Set((key.GetBytes()), (key.Length()));

			SetFilterItems(xpath);
			SetMode(2);
			targetXPath.Set(xpath);

			NotifyInfo("Starting to append Signature XML element.");
			NotifyWarning(FormatOne("XPath: {0}", xpath));

			RecordStep(0, 0);
			Process();
			RecordStep(100, 0);


			NotifyInfo("Append of Signature XML element done.");

			// Raised only after the whole document was processed, so output has already gone to
			// outputTransform.
			if (!xpathFound)
			{
				throw new EngineException(ReservedCode608, "Invalid SignatureXPath value.");
			}

		}

		/* *
		 * Called when a document event is found.
		 */
		protected internal override void DispatchEvent(int lEventCode, string asEventData, string asElementUri, string asElementName, string asNameSpace)
		{
			// Passes the UTF-8 byte length of each event's data, not its character count, to
			// SeekAndApply.
			SeekAndApply(ByteArrayHelper.GetUtf8Bytes(asEventData).Length, 0);
			if ((!xpathFound))
			{
				// An empty target or "/" matches the first event with code 2 at stack depth 1. The
				// signature is emitted, and then the event itself is passed on below.
				if (((targetXPath.Length() == 0)) || ((targetXPath.EqualsText("/"))))
				{
					if ((((lEventCode == 2) && (StackDepth() == 1))))
					{
						xpathFound = true;
						NotifyWarning("XPath found, appending signature element.");
						GenerateSignature();
						NotifyWarning((FormatOne("Signature element: {0}", (signatureElement.SignatureXml.GetText()))));
						EmitOutput(0, (signatureElement.SignatureXml.GetText()));
					}
				}
				else if ((((lEventCode == 2) && (TopFrame().IsDefaultFlag()))))
				{
					xpathFound = true;
					NotifyWarning("XPath found, appending signature element.");
					GenerateSignature();
					NotifyWarning((FormatOne("Signature element: {0}", (signatureElement.SignatureXml.GetText()))));
					// Position 0 places the signature before the matching event's output, and 1
					// places it after.
					if ((position == 0))
					{
						EmitOutput(0, (signatureElement.SignatureXml.GetText()));
						base.DispatchEvent(lEventCode, asEventData, asElementUri, asElementName, asNameSpace);
					}
					else if ((position == 1))
					{
						base.DispatchEvent(lEventCode, asEventData, asElementUri, asElementName, asNameSpace);
						EmitOutput(0, (signatureElement.SignatureXml.GetText()));
					}
					// Returning here keeps the matching event from being passed on a second time.
					return;
				}
			}
			base.DispatchEvent(lEventCode, asEventData, asElementUri, asElementName, asNameSpace);
		}

		/* *
		 * Generates the signature.
		 */
		private void GenerateSignature()
		{
			StringList namespaces = new StringList();
			TextBuffer document = new TextBuffer();

			XmlNamespaceContext context = TopFrame();

			RecordStep(40, 0);

			/** Get the in-scope namespaces. **/
			CollectNamespaces(namespaces);
			context.CopyPrefixes(namespaces);

			// The Signature XML is wrapped in a doc element that declares each in-scope namespace,
			// so those bindings are present when SignedInfo is canonicalized. With no namespaces
			// it is passed bare.
			if (namespaces.Count() > 0)
			{
				document.Append("<doc ");
				for (int i = 0; i < namespaces.Count(); i++)
				{
					String attr = namespaces.Get(i);
					String value = RenderAncestor(attr, true);
					document.Append((FormatTwo("{0}=\"{1}\" ", attr, value)));
				}
				document.Append(">");
				document.Append((signatureElement.SignatureXml.GetText()));
				document.Append("</doc>");
			}
			else
			{
				document.Append((signatureElement.SignatureXml.GetText()));
			}

			TextBuffer signatureValue = new TextBuffer();
			SignatureValueCalculator calculator = new SignatureValueCalculator();
			IProcessor processor = GetCursor();

			// IgnoreErrors is forced off for the calculation, and the earlier value is put back
			// afterwards.
			bool ignoreErrors = false;
			if (processor != null)
			{
				ignoreErrors = processor.GetIgnoreErrors();
				processor.SetIgnoreErrors(false);
			}

			calculator.SetCursor(processor);
			calculator.ComputeSignatureValue((document.GetText()), (signatureElement.CanonicalizationMethod.GetText()), normalized, inclusiveNamespacesPresent, (signatureElement.SignatureMethod.GetText()), certificate, hmacKey, signatureValue);

			signatureElement.SignatureValue.Set((signatureValue.GetText()));

			// Rebuilding after the value is set puts the SignatureValue into SignatureXml, which
			// DispatchEvent then emits.
			signatureElement.BuildSignatureXml();

			RecordStep(80, 0);

			if (processor != null)
			{
				processor.SetIgnoreErrors(ignoreErrors);
			}
		}

		protected internal override void Finish()
		{
			base.Finish();
			outputTransform.Finish();
		}

		protected internal override void EmitOutput(int code, string text)
		{
			// All output is redirected to the XmlOutputTransform given to AppendSignature, so that
			// call must set it before Process runs.
			outputTransform.EmitOutput(code, text);
		}
	}
}
