/*
 * Collects the text of every XML-DSig Signature element in a document as it streams through the
 * filtered transform. FindSignatureElements clears its state and runs Process, which calls
 * DispatchEvent for each event. DispatchEvent starts capturing at a Signature start event and
 * appends every event's data while capturing. At the Signature end event it stores the captured
 * text. The start tag is not copied as read but rebuilt by NormalizeElement with the in-scope
 * namespaces declared on it, so each stored element carries its own namespace bindings.
 */
namespace App.Crypto
{
	/* Signature Finder. */
	internal class SignatureFinder : FilteredXmlTransform
	{
		private bool insideSignature;
		private StringList foundSignatures = new StringList();
		private TextBuffer currentSignature = new TextBuffer();


		public SignatureFinder() : base(null, new object())
		{
		}

		/* *
		 * Call to locate signature elements.
		 */
		public void FindSignatureElements(StringList asElements)
		{
			NotifyInfo("Finding all signature elements.");

			currentSignature.Clear();
			foundSignatures.Clear();
			insideSignature = false;

			// The caller's list is cleared before processing and filled only after processing
			// finishes.
			asElements.Clear();

			RecordStep(0, 0);
			Process();
			RecordStep(100, 0);

			NotifyInfo(FormatInt("{0} signature elements found.", (foundSignatures.Count())));
			for (int i = 0; i < foundSignatures.Count(); i++)
			{
				asElements.Add((foundSignatures.Get(i)));
			  NotifyWarning((FormatInt("Signarue {0}:", i)));
			  NotifyWarning((foundSignatures.Get(i)));
			}
		  NotifyInfo("Finished finding signature elements.");
		}

		/* *
		 * Called when a document event is found.
		 */
		protected internal override void DispatchEvent(int lEventCode, string asEventData, string asElementUri, string asElementName, string asNameSpace)
		{
			SeekAndApply(ByteArrayHelper.GetUtf8Bytes(asEventData).Length, 0);

			// The end check comes before the insideSignature check, so the closing tag is appended
			// and the capture is stored rather than only appended.
			if ((((lEventCode == 2) && HasNamespaceDeclaration(asElementName, "Signature", XmlDsigNamespace))))
			{
				insideSignature = false;
				currentSignature.Append((asEventData));
				foundSignatures.Add((currentSignature.GetText()));
				currentSignature.Clear();
			}
			else if (insideSignature)
			{
				currentSignature.Append((asEventData));
			}
			else if (((lEventCode == 1) && HasNamespaceDeclaration(asElementName, "Signature", XmlDsigNamespace)))
			{
				insideSignature = true;

				TextBuffer normalized = new TextBuffer();

				NotifyWarning("Found Signature element, starting to normalize");

				// The start tag's own event data is not appended; its normalized form takes its
				// place.
				NormalizeElement((asElementName), normalized);

				currentSignature.Append((normalized.GetText()));

				NotifyWarning("Normalize succeeded.");
				NotifyError((FormatOne("Signature value with ancestor namespace: {0}", (normalized.GetText()))));
			}
		}

		/**
		 * Normalizes the element by explicitly entering the namespaces that are in scope.
		 */
		private void NormalizeElement(string asElement, TextBuffer output)
		{
			/** Get the in-scope namespaces. **/
			StringList defaultNamespaces = new StringList();
			StringList values = new StringList();
			StringList prefixes = new StringList();
			StringList usedNamespaces = new StringList();
			StringList ancestorValues = new StringList();
			StringList ancestorNamespaces = new StringList();

			XmlNamespaceContext context = TopFrame();

			// Aliases and prefixes come from the top frame, and ancestor declarations come from
			// CollectNamespaces.
			context.CopyAliases(defaultNamespaces);
			context.CopyPrefixes(prefixes);
			CollectNamespaces(ancestorNamespaces);

			for (int i = 0; i < ancestorNamespaces.Count(); i++)
			{
				ancestorValues.Add((RenderAncestor(ancestorNamespaces.Get(i), false)));
			}

			/** Process default namespaces. */

			TextBuffer uri = new TextBuffer();

			/* Normalize default namespaces. */
			for (int i = 0; i < defaultNamespaces.Count(); i++)
			{

				uri.Clear();

				// An alias or prefix whose URI cannot be resolved is paired with an empty value,
				// keeping names and values index-aligned.
				if ((context.TryGetAliasUri((defaultNamespaces.Get(i)), uri)))
				{
					values.Add((uri.GetText()));
				}
				else
				{
					values.Add((""));
				}
			}


			/* Normalize prefixed namespaces. */
			for (int i = 0; i < prefixes.Count(); i++)
			{

				uri.Clear();

				if ((context.TryGetPrefixUri((prefixes.Get(i)), uri)))
				{
					usedNamespaces.Add((uri.GetText()));
				}
				else
				{
					usedNamespaces.Add((""));
				}
			}

			/* Construct the element. */

			/** Open **/

			output.Append("<");
			output.Append(asElement);

			// Declarations are written prefixed first, then ancestor, then default.
			AppendAttributes(prefixes, usedNamespaces, output);

			AppendAttributes(ancestorNamespaces, ancestorValues, output);

			AppendAttributes(defaultNamespaces, values, output);

			/* Close open. */
			output.Append(">");
		}

		private void AppendAttributes(StringList names, StringList values, TextBuffer output)
		{
			for (int i = 0; i < names.Count(); i++)
			{

				// Entries with an empty name are skipped. values is read at the same index, so it
				// must be at least as long as names.
				if (!XmlAlgorithmMapper.TextEquals(names.Get(i), ""))
				{
					output.Append(" ");
					output.Append((names.Get(i)));
					output.Append("=\"");
					output.Append((values.Get(i)));
					output.Append("\"");
				}
			}
		}
	}
}
