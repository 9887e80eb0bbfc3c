/*
 * Computes or checks the digests of a signature's references in one streaming pass over the
 * document. Each entry point stores the signature and prepares every reference's digest pipeline
 * through CanonicalizeInto, then calls Process. During Process, DispatchEvent hands each chunk of
 * data to all non-excluded references, and Finish sends a closing empty chunk that lets each
 * reference store its digest. The signature field must be set before Process runs, because both
 * callbacks read it.
 */
using System;

using SharedCore;




namespace App.Crypto

{
  class ReferenceDigestChecker : FilteredXmlTransform {

    private SignatureElement signature;



    /// <summary>
    /// Digest values read from the signature before processing; VerifyDigests reads them back by
    /// reference index to compare them with the recomputed ones.
    /// </summary>
    private StringList digestValues = new StringList();



    public ReferenceDigestChecker() : base (null, new Object())

    {

    }



    public void VerifyDigests(SignatureElement element, bool preserveWhitespace, bool normalizeLineEndings)

    {

      signature = element;

      digestValues._pDb();

      for (int i = 0; i < signature.References._SiA(); i++) {

        XmlReference reference = (XmlReference)(signature.References._IjB(i));

        digestValues._BfA(reference.GetDigestValue());

        // The stored digest is blanked so that afterwards it holds only the value recomputed
        // during Process. Passing true asks CanonicalizeInto to strip the Signature element when
        // the reference lists ENVELOPED.
        reference.SetDigestValue("");

        reference.CanonicalizeInto(GetCursor(), true, preserveWhitespace, normalizeLineEndings);

      }

      RecordStep(0, 0);

      Process();

      RecordStep(100, 0);

      TextBuffer expected;

      expected = new TextBuffer();

      for (int index = 0; index < signature.References._SiA(); index++) {

        XmlReference reference = (XmlReference)(signature.References._IjB(index));

        if (!reference.IsExcluded()) {

          expected.Set(digestValues._X6A(index));

          // The comparison ignores case, so hex digests that differ only in letter case still
          // match; excluded references are skipped entirely.
          if (!expected.EqualsIgnoreCase(reference.GetDigestValue())) {

            TextBuffer message = new TextBuffer();

            // A result of 0 from this check on the recomputed digest is reported as a missing
            // element rather than as a digest mismatch.
            if (_44A(reference.GetDigestValue()) == 0) {

              message.Set("Cannot find XMLElement \"{1}\" with URI \"{0}\".");

              message.Replace("{0}", reference.GetId());

              message.Replace("{1}", reference.GetUri());

            }

            else {

              message.Set("Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\".");

              message.Replace("{0}", reference.GetId());

              message.Replace("{1}", expected.ToText());

              message.Replace("{2}", reference.GetDigestValue());

            }

            NotifyInfo(FormatInt("Error matching digest {0} value:", index));

            NotifyInfo(message.ToText());

            throw new EngineException(ReservedCode603, message.ToText());

          }

        }

      }

    }



    public void ComputeDigests(SignatureElement element, bool preserveWhitespace, bool normalizeLineEndings)

    {

      signature = element;

      TextBuffer empty;

      for (int i = 0; i < signature.References._SiA(); i++) {
        XmlReference reference = (XmlReference)signature.References._IjB(i);
        reference.SetDigestValue("");
        reference.CanonicalizeInto(GetCursor(), false, preserveWhitespace, normalizeLineEndings);
      }

      RecordStep(0, 0);

      Process();

      RecordStep(100, 0);

      empty = new TextBuffer();

      for (int index = 0; index < signature.References._SiA(); index++) {

        XmlReference reference = (XmlReference)signature.References._IjB(index);

        // A digest still empty after Process means the reference's pipeline produced no bytes,
        // since Canonicalize stores a digest only when the byte count is above zero. That case is
        // reported as a missing element.
        if (!reference.IsExcluded() && empty.EqualsIgnoreCase(reference.GetDigestValue())) {

          TextBuffer message = new TextBuffer();

          message.Set("Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\".");

          message.Replace("{0}", reference.GetId());

          message.Replace("{1}", reference.GetUri());

          throw new EngineException(ReservedCode603, message.ToText());

        }

      }

    }



    protected internal override void DispatchEvent(int code, string data, string name, string value, string extra)

    {

      // Advances the base position by the byte length of the chunk before the references consume
      // it.
      SeekAndApply(ByteArrayHelper._Rwc(data).Length, 0);

      for (int i = 0; i < signature.References._SiA(); i++) {

        XmlReference reference = (XmlReference)(signature.References._IjB(i));

        if (!reference.IsExcluded()) {

          reference.Canonicalize(data, false);

        }

      }

    }



    protected internal override void Finish()

    {

      for (int i = 0; i < signature.References._SiA(); i++) {

        XmlReference reference = (XmlReference)signature.References._IjB(i);

        if (!reference.IsExcluded()) {

          // An empty chunk with final set makes each reference close its pipeline and store its
          // digest.
          reference.Canonicalize("", true);

        }

      }

      base.Finish();

    }

  }

}
