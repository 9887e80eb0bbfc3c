/*
 * Holds one signature reference: its target URI, id, digest method, digest value, comma-separated
 * transform chain and matching inclusive namespace prefixes, plus a flag that excludes it from
 * digesting. CanonicalizeInto rebuilds the owned DigestPipe from these settings for one run.
 * Canonicalize then feeds the pipe data chunks, and on the final chunk the pipe's output replaces
 * the digest value. New and reset references target "/" with SHA1 and C14N.
 */
using System;

using SharedCore;





namespace App.Crypto

{

  class XmlReference : System.ICloneable {
    private bool excluded;



    private TextBuffer uri = new TextBuffer();



    private TextBuffer id = new TextBuffer();



    private TextBuffer digestMethod = new TextBuffer();



    private TextBuffer digestValue = new TextBuffer();



    private TextBuffer canonicalMethod = new TextBuffer();



    private TextBuffer inclusiveNamespaces = new TextBuffer();



    private DigestPipe digestPipe = new DigestPipe();



    public XmlReference(string referenceUri, string referenceId, string digestAlgorithm, string digest, string canonicalization)

    {

      Initialize();

      uri.Set(referenceUri);

      id.Set(referenceId);

      digestMethod.Set(digestAlgorithm);

      digestValue.Set(digest);

      canonicalMethod.Set(canonicalization);

    }



    public XmlReference()

    {

       Initialize();
    }



    public void Initialize()

    {

      uri.Set("/");

      id.Clear();

      digestMethod.Set("SHA1");

      digestValue.Clear();

      canonicalMethod.Set("C14N");

      inclusiveNamespaces.Clear();

      excluded = false;

    }



    public void CanonicalizeInto(IProcessor cursor, bool removeSignature, bool preserveWhitespace, bool normalizeLineEndings)

    {

      StringList methods = new StringList();

      StringList prefixes = new StringList();

      digestPipe.ResetPipe();

      digestPipe.SetCursor(cursor);

      digestPipe.SetByteCount(0);

      digestPipe.SetDigestAlgorithm(GetDigestMethod());

      // Transforms and prefixes are both split on commas, with empty prefix tokens kept, so prefix
      // i stays aligned with transform i.
      digestPipe.SplitTokens(GetCanonicalMethod(), ",", methods);

      digestPipe.SplitTokensKeepEmpty(GetInclusiveNamespaces(), ",", prefixes);

      bool hasTransform = false;

      bool enveloped = false;

      // ENVELOPED only sets a flag, and when removeSignature is true it also adds a filter that
      // drops the Signature element. Every other transform becomes a canonicalizer scoped to the
      // URI. A later non-enveloped transform clears the flag, so the flag survives only when
      // ENVELOPED comes last.
      for (int i = 0; i < methods._lBb(); i++) {

        if (XmlAlgorithmMapper.TextEquals("ENVELOPED", methods._X6A(i))) {

          enveloped = true;

          if (removeSignature) {

            digestPipe.AddSimpleProcessor("Signature", 1);

          }

        }

        else {

          enveloped = false;

          hasTransform = true;

          digestPipe.AddCanonicalizerDefault(methods._X6A(i), GetUri(), preserveWhitespace, normalizeLineEndings, prefixes._X6A(i));

        }

      }

      // Example: "C14N,ENVELOPED" ends with the flag set, so the closing C14N step below keeps
      // whitespace regardless of the caller's setting; "ENVELOPED,C14N" does not.
      if (enveloped) {

        preserveWhitespace = true;

      }

      // A plain C14N stage is always appended last. When no non-enveloped transform was given, as
      // with "ENVELOPED" alone, a processor selecting the URI is also added.
      digestPipe.AddCanonicalizerDefault("C14N", "", preserveWhitespace, normalizeLineEndings, "");

      if (! hasTransform) {

        digestPipe.AddSimpleProcessor(GetUri(), 0);

      }

    }



    public void Canonicalize(string data, bool final)

    {

      digestPipe.ProcessInputData(data, final);

      // A final call with zero processed bytes leaves the existing digest value in place.
      if ((final == true) && (digestPipe.GetByteCount() > 0)) {

        SetDigestValue(digestPipe.GetOutput());

      }

    }



    public string GetUri()
    {
      return uri.ToText();

    }



    public string GetId()
    {

      return id.ToText();

    }



    public string GetDigestMethod()
    {

      return digestMethod.ToText();

    }



    public string GetDigestValue()
    {

      return digestValue.ToText();

    }



    public string GetCanonicalMethod()
    {

      return canonicalMethod.ToText();

    }



    public string GetInclusiveNamespaces()
    {

      return inclusiveNamespaces.ToText();

    }



    public bool IsExcluded()
    {

      return excluded;

    }



    public void SetUri(string value)
    {

      uri.Set(value);

    }



    public void SetId(string value)
    {

      id.Set(value);

    }



    public void SetDigestMethod(string value)
    {

      digestMethod.Set(value);

    }



    public void SetDigestValue(string value)
    {

      digestValue.Set(value);

    }



    public void SetCanonicalMethod(string value)
    {

      canonicalMethod.Set(value);

    }



    public void SetInclusiveNamespaces(string value)
    {

      inclusiveNamespaces.Set(value);

    }



    public void SetExcluded(bool value)
    {

      excluded = value;

    }



    /// <summary>
    /// The copy carries the five constructor strings and the prefixes; its excluded flag starts
    /// false and it gets its own fresh pipe.
    /// </summary>
    public object Clone()
    {

        XmlReference copy = new XmlReference(uri.ToText(), id.ToText(), digestMethod.ToText(), digestValue.ToText(), canonicalMethod.ToText());

        copy.SetInclusiveNamespaces(GetInclusiveNamespaces());

        return copy;

    }
  }
}
