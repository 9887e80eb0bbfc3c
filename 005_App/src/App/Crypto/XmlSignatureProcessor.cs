/*
 * Signs XML documents and verifies their signatures, sending progress and messages to a listener
 * when the owner implements SignatureListener. Signing adds a default reference when none exists,
 * computes the reference digests, fills KeyInfo from the certificate, builds the signature XML and
 * inserts it at the signature path. Verification finds every signature element, and for each one
 * it parses the element, picks the signer certificate, fires the SignatureInfo event, checks the
 * reference digests and then checks the signature value with RSA, DSA or HMAC. State persists
 * between calls; Reset clears the signature, the found-signature list and signedBytes, but not the
 * certificates.
 */
using System;

using System.Security.Cryptography;

using SharedCore;

namespace App.Crypto
{
  class XmlSignatureProcessor : ProcessorSettings {
    private const int StateIdle = 0;
    private const int StateVerifying = 1;
    private const int StateSigning = 2;
    private const int AlgorithmUnknown = -1;
    private const int AlgorithmRsa = 0;
    private const int AlgorithmDsa = 1;
    private const int AlgorithmHmac = 2;
    /// <summary>
    /// SignXml and VerifyXml set this for their duration and return it to StateIdle in their
    /// finally blocks.
    /// </summary>
    private int state;
    private int signatureRelationship;
    private CertificateData signerCertificate;
    /// <summary>
    /// True when signerCertificate was taken from a signature's KeyInfo rather than supplied by the
    /// caller; VerifySignature then discards it before handling the next signature.
    /// </summary>
    private bool signerFromKeyInfo;
    private CertificateData certificate;
    private bool pending;
    private SignatureListener listener;
    private SignatureElement signature = new SignatureElement();
    private StringList signatures = new StringList();
    private TextBuffer signaturePath = new TextBuffer();
    /// <summary>
    /// Used as the HMAC key during verification when non-empty, and also handed to the appender
    /// when signing.
    /// </summary>
    private ByteBuffer signedBytes = new ByteBuffer();
    private SharedCore.ObjectList transforms = new SharedCore.ObjectList();

    public XmlSignatureProcessor(object owner, object context) : 
        base(owner, context)
    {
        // Only an owner that implements SignatureListener receives events; otherwise the
        // forwarding methods below do nothing.
        if (owner is SignatureListener) {
            listener = (SignatureListener)owner;
        }
      try {
        // An EngineException from Reset is ignored so that construction still succeeds.
        Reset();
      }
      catch (EngineException) {
      }
      pending = false;
    }

    public ObjectList GetReferences()
    {
      return signature.References;
    }

    public CertificateData GetSignerInfo()
    {
      return signerCertificate;
    }



    /// <summary>
    /// Clearing the KeyInfo flag keeps this certificate in place across every signature that
    /// VerifyXml processes.
    /// </summary>
    public void SetSignerInfo(CertificateData value)
    {
      signerCertificate = value;
      signerFromKeyInfo = false;
    }



    public CertificateData GetCertificateInfo()
    {
      return certificate;
    }



    public void SetCertificateInfo(CertificateData value)
    {
      certificate = value;
    }



    public ObjectList GetTransforms()
    {
      return transforms;
    }



    public byte[] GetSignedBytes()
    {
      return signedBytes.ToArray();

    }



    /// <summary>
    /// For each named setting, a query returns the current value; otherwise the argument's value is
    /// stored and the method returns an empty string. SignerCertCount and SignerCertEncoded answer
    /// only queries, so setting them falls through to the base class, as unknown names do.
    /// </summary>
    protected internal override string ResolveSetting(ArgumentReader argument)
    {
      if (argument.IsName("SignatureID")) {

        if (argument.IsQuery()) {

          return GetSignatureId();

        }

        SetSignatureId(argument.GetString());

      }

      else if (argument.IsName("SignatureXML")) {

        if (argument.IsQuery()) {

          return GetSignatureXml();

        }

        SetSignatureXml(argument.GetString());

      }

      else if (argument.IsName("KeyInfoXML")) {

        if (argument.IsQuery()) {

          return signature.KeyInfo._1kc.ToText();

        }

        signature.KeyInfo._1kc.Set(argument.GetString());

      }

      else if (argument.IsName("KeyName")) {

        if (argument.IsQuery()) {

          return signature.KeyInfo._oZA.ToText();

        }

        signature.KeyInfo._oZA.Set(argument.GetString());

      }

      else if (argument.IsName("SignatureRelationship")) {

        if (argument.IsQuery()) {

          return "" + signatureRelationship;

        }

        signatureRelationship = argument.GetInt();

      }

      else if (argument.IsName("SignerCertCount") && argument.IsQuery()) {

        return "" + signature.KeyInfo._bt._lBb();

      }

      else if (argument.IsName("SignerCertEncoded") && argument.IsQuery()) {

        int index = argument._ix();

        // An index outside 0 to count - 1 yields an empty string rather than an error.
        if ((index < 0) || (index >= signature.KeyInfo._bt._lBb())) {

          return "";

        }

        return signature.KeyInfo._bt._X6A(index);

      }

      else {
        return base.ResolveSetting(argument);
      }
      return "";

    }

        


    public override void OnError(int code, string message)
    {

      if (listener != null) {

          listener._VCB(code, message);
      }

    }



    public virtual void NotifySignatureInfo(string signatureId, bool signerCertParsed)
    {

      if (listener != null) {

          listener._d8B(signatureId, signerCertParsed);
      }

    }



    public override void WriteMessage(string message)
    {

      if (listener != null) {

          listener._jkB(message);
      }

    }



    public override void ReportProgress(long bytes, int percent, int direction, bool[] cancel)
    {

      if (listener != null) {

          listener._oFC(bytes, percent, direction, cancel);
      }

    }



    /// <summary>
    /// Returns the index that GetC14NIndex gives for the current canonicalization method name;
    /// SetDigestMethod does the reverse mapping and stores the name.
    /// </summary>
    public int GetHashAlgorithmId()
    {

      return GetC14NIndex(signature.CanonicalizationMethod.ToText());

    }



    public string GetSignatureMethod()
    {

      return signature.SignatureMethod.ToText();

    }



    public string GetSignatureId()
    {

      return signature.SignatureId.ToText();

    }



    public string GetSignatureXml()
    {

      return signature.SignatureXml.ToText();

    }



    public string GetSignaturePath()
    {

      return signaturePath.ToText();

    }



    public void SetDigestMethod(int index)
    {

      // The name is written into the shared OutputBuffer first and then copied into the
      // signature's canonicalization method.
      GetC14NNameByIndex(index, OutputBuffer);

      signature.CanonicalizationMethod.Set(OutputBuffer.ToText());

    }



    public void SetSignatureMethod(string value)
    {
      signature.SignatureMethod.Set(value);

    }



    public void SetSignatureId(string value)
    {
      signature.SignatureId.Set(value);

    }



    public void SetSignatureXml(string value)
    {

      signature.SignatureXml.Set(value);

    }



    public void AppendSignedBytes(string value)
    {
      signedBytes._i1c(value);
    }



    public void SetSignaturePath(string value)
    {
      signaturePath.Set(value);
    }



    public void SetSignedBytes(byte[] value)
    {

      signedBytes.Set(value);

    }



    /// <summary>
    /// Restores the defaults: relationship 0, mode 2, an empty signature list and empty signed
    /// bytes, and a reset signature bound to the current cursor with path "/". Null members are
    /// recreated before use.
    /// </summary>
    public override void Reset()
    {

      base.Reset();

      state = 1;

      signatureRelationship = 0;

      if (signature == null) {
        signature = new SignatureElement();

      }

      if (signatures == null) {
        signatures = new StringList();

      }

      if (signedBytes == null) {
        signedBytes = new ByteBuffer();

      }

      if (signaturePath == null) {
        signaturePath = new TextBuffer();

      }

      signatures._pDb();

      signedBytes.Clear();

      SetMode(2);

      signature.Reset();

      signature.SetCursor(GetCursor());

      signaturePath.Set("/");

    }



    public void SignXml()
    {

      state = 2;

      NotifyInfo("Starting to sign XML.");

      bool addedDefault = false;

      try {

        // A signature with no references gets one default reference for this call only; when that
        // default was added, the finally block clears the list again.
        addedDefault = signature.References._SiA() == 0;

        if (addedDefault) {

          XmlReference reference = new XmlReference();

          signature.References.Add(reference);

        }

        // Input from a stream or from progress events is first saved to a temporary file whose
        // path becomes the XML text; the finally block deletes that file and clears the text.
        if ((InputSource != null) || (ReadFromProgressEvent)) {

          TextBuffer path = new TextBuffer();

          AppendTempFilePath(path);

          SetXmlText(path.ToText());

        }

        RecordStepAt(0, 100, 0, 0);

        // Digests must be computed before BuildSignature so that the signature XML contains them,
        // and the signature must exist before it is appended.
        ComputeReferenceDigests();

        BuildSignature();

        AppendSignatureToDocument();

        RecordStepAt(0, 100, 100, 0);

      } finally {

        NotifyInfo("Finished signing XML.");

        state = StateIdle;

        if (addedDefault) {

          signature.References.Clear();

        }

        DeleteTempFile(XmlText());

        SetXmlText("");

      }

    }



    public void VerifyXml()
    {

      state = StateVerifying;

      NotifyInfo("Starting to verify signature(s).");

      LogInputSource();

      try {

        if ((InputSource != null) || (ReadFromProgressEvent)) {
          TextBuffer path = new TextBuffer();
          AppendTempFilePath(path);
          SetXmlText(path.ToText());
        }

        RecordStepAt(0, 100, 0, 0);

        FindSignatures();

        RecordStepAt(50, 95, 0, 0);

        for (int i = 0; i < signatures._lBb(); i++) {

          // Splits the 50 to 95 progress band evenly using integer division: with 3 signatures the
          // ranges are 50-65, 65-80 and 80-95.
          int start = 50 + (45 * i) / signatures._lBb();

          int end = 50 + (45 * (i + 1)) / signatures._lBb();

          NotifyInfo(FormatInt("Verifying signature {0}:", i));

          SetRangeStart(start);

          SetRangeEnd(end);

          VerifySignature(signatures._X6A(i));

        }

        RecordStepAt(50, 95, 100, 0);

        RecordStepAt(0, 100, 100, 0);

      } finally {

        NotifyInfo("Finished verify signature(s).");

        state = StateIdle;

        DeleteTempFile(XmlText());

        SetXmlText("");

      }

    }



    private void FindSignatures()
    {

      SignatureFinder finder = new SignatureFinder();

      SetCursorOffset(5);

      SetCursorLength(45);

      finder.SetCursor(GetCursor());

      finder.CopySettings(this);

      finder.FindSignatureElements(signatures);

      // An empty result is error ReservedCode606, so VerifyXml fails whenever the finder returns
      // no elements.
      if (signatures._lBb() == 0) {
        throw new EngineException(ReservedCode606, "Cannot find a valid signature in the XML document.");
      }

    }



    private void VerifySignature(string signatureXml)
    {

      // The current progress pair is saved so that the digest check can use a sub-range and the
      // value check can restore the full one.
      int rangeStart = GetCursorOffset();

      int rangeEnd = GetCursorLength();

      // A caller-supplied signer certificate holding key material is used. Otherwise certificate
      // data carried by KeyInfo is used for this signature only.
      if (signerCertificate == null || signerFromKeyInfo) {

        signerCertificate = new CertificateData();
        signerFromKeyInfo = false;

      }

      CertificateData keyCertificate = new CertificateData();

      signature.ResetFields(true);

      SetFilterItems("");

      signature.SignatureXml.Set(signatureXml);

      RecordStep(10, 0);

      signature.ParseSignature(this, keyCertificate);

      RecordStep(30, 0);

      if (signature.KeyInfo._r7 && ! HasAnyAlgorithmInfo(signerCertificate)) {
        signerCertificate = keyCertificate;
        signerFromKeyInfo = true;

      }

      NotifyWarning("Firing SignatureInfo event.");

      // The references are dumped after the event returns, so the log shows them as they will be
      // checked.
      NotifySignatureInfo(GetSignatureId(), signature.KeyInfo._r7);

      NotifyWarning("SignatureInfo event has returned. The current references are:");

      signature.DumpReferences();

      // Digest checking uses 35% to 65% of the saved range: for 50 and 65, integer division gives
      // 55 and 59.
      SetCursorOffset(rangeStart + (((rangeEnd - rangeStart) * 35) / 100));

      SetCursorLength(rangeStart + (((rangeEnd - rangeStart) * 65) / 100));

      VerifyReferenceDigests();

      SetCursorOffset(rangeStart);

      SetCursorLength(rangeEnd);

      VerifySignatureValue();

    }



    private void VerifyReferenceDigests()
    {

      NotifyInfo("Verifying digest value for all references.");

      ReferenceDigestChecker checker = new ReferenceDigestChecker();

      checker.SetCursor(GetCursor());

      checker.CopySettings(this);

      checker.VerifyDigests(signature, GetPreserveWhitespace(), GetNormalizeLineEndings());

      NotifyInfo("Finished verifying digest value for all references.");

    }



    private void VerifySignatureValue()
    {

      NotifyInfo("Starting to verify signature value.");

      RsaStream rsa = new RsaStream(null, new Object());

      DsaSignatureTransform dsa = new DsaSignatureTransform(null, new Object());

      HashStream hmac = new HashStream(null, new Object());

      TextBuffer signedInfo = new TextBuffer();

      TransformPipe pipe = new TransformPipe();

      int algorithm = -1;

      RecordStep(70, 0);

      pipe.SetCursor(GetCursor());

      // SignedInfo is canonicalized with the signature's own method and inclusive prefixes, and
      // these canonical bytes, not the raw XML, are what gets verified.
      pipe.AddCanonicalizerDefault(signature.CanonicalizationMethod.ToText(), "SignedInfo", GetPreserveWhitespace(), GetNormalizeLineEndings(), signature.InclusiveNamespacePrefixes.ToText());

      pipe.ProcessInputData(signature.SignatureXml.ToText(), true);

      signedInfo.Set(pipe.GetOutput());

      // The two RSA methods differ only in the digest id given to the RSA stream (2 or 0); both
      // set algorithm to 0, the AlgorithmRsa value.
      if (XmlAlgorithmMapper.TextEquals(signature.SignatureMethod.ToText(), RsaSha256Name)) {
        rsa.SetDigestId(2);

        algorithm = 0;

      }

      else if (XmlAlgorithmMapper.TextEquals(signature.SignatureMethod.ToText(), RsaSha1Name)) {
        rsa.SetDigestId(0);

        algorithm = AlgorithmRsa;

      }

      else if (XmlAlgorithmMapper.TextEquals(signature.SignatureMethod.ToText(), DsaSha1Name)) {

        dsa.SetHashAlgorithmId(0);

        algorithm = AlgorithmDsa;

      }

      else if (XmlAlgorithmMapper.TextEquals(signature.SignatureMethod.ToText(), HmacSha1Name)) {
        algorithm = AlgorithmHmac;

      }

      else {

        // Any other signature method is rejected with ReservedCode602 before any key is checked.
        throw new EngineException(ReservedCode602, FormatOne("Signature algorithm '{0}' is not supported.", signature.SignatureMethod.ToText()));

      }

      byte[] signedInfoBytes = ByteArrayHelper._Rwc(signedInfo.ToText());

      byte[] signatureValue = ByteArrayHelper._fN(signature.SignatureValue.ToText());

      if ((algorithm == AlgorithmRsa) || (algorithm == AlgorithmDsa)) {

        // RSA and DSA need a signer certificate with algorithm information, either supplied by the
        // caller or taken from KeyInfo; HMAC does not.
        if (! HasAnyAlgorithmInfo(signerCertificate)) {

          throw new EngineException(ReservedCode611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");

        }

      }

      if (algorithm == AlgorithmRsa) {

        rsa.SetSignerCertificate(signerCertificate);

        rsa.SetSignature(signatureValue);

        rsa.SetInputData(signedInfoBytes);

        if (rsa.VerifyHash() == false) {

          throw new EngineException(ReservedCode604, "Failed to verify signature using SignerCert.");

        }

      }

      else if (algorithm == AlgorithmDsa) {

        dsa.SetSignerKeyCertificate(signerCertificate);

        dsa.SetSignatureValue(signatureValue);

        dsa.SetInputBytes(signedInfoBytes);

        if (dsa.VerifyHash() == false) {

          throw new EngineException(ReservedCode604, "Failed to verify signature using SignerCert.");

        }

      }

      else {

        TextBuffer computed = new TextBuffer();

        hmac.SetEncrypting(false);

        hmac.SetAlgorithm(11);

        hmac.SetInputBytes(signedInfoBytes);

        // The HMAC key is set only when signedBytes is non-empty; the computed output is then
        // converted to text and compared to SignatureValue ignoring case.
        if (signedBytes._kDC() > 0) {
          hmac.SetHmacKey(signedBytes.ToArray());

        }

        hmac.ProcessStream();

        computed.Set(ByteArrayHelper._kRb(ByteArrayHelper._t5(hmac.GetOutputBytes(), false)));

        if (! computed.EqualsIgnoreCase(signature.SignatureValue.ToText())) {
          throw new EngineException(ReservedCode604, "Failed to verify signature.");
        }

      }

      NotifyInfo("Finished verifying signature value.");

      RecordStep(90, 0);

    }



    private void ComputeReferenceDigests()
    {

      ReferenceDigestChecker checker = new ReferenceDigestChecker();

      // The digest pass reports progress in the 5 to 45 band, the same band FindSignatures uses
      // during verification.
      SetCursorOffset(5);

      SetCursorLength(45);

      checker.SetCursor(GetCursor());

      checker.CopySettings(this);

      checker.ComputeDigests(signature, GetPreserveWhitespace(), GetNormalizeLineEndings());

    }



    private void BuildSignature()
    {

      RecordStepAt(50, 70, 0, 0);

      // KeyInfo is filled from the certificate before the signature XML is built, so the built XML
      // includes it.
      ApplyCertificateKeyInfo();

      signature.BuildSignatureXml();

      RecordStepAt(50, 70, 100, 0);

    }



    private void ApplyCertificateKeyInfo()
    {

      if (certificate != null) {

        TextBuffer keyInfo = new TextBuffer();

        keyInfo.SetBytes(certificate._FNB(false));

        keyInfo.Replace(_TRB, "");

        // The certificate text goes to one KeyInfo field if it contains "<X509Data>" and to
        // another otherwise; nothing changes when no certificate is set.
        if (keyInfo._KO("<X509Data>")) {

          signature.KeyInfo._lGA.Set(keyInfo.ToText());

        }

        else {

          signature.KeyInfo._qdA.Set(keyInfo.ToText());

        }

      }

    }



    private void AppendSignatureToDocument()
    {

      SignatureAppender appender = new SignatureAppender();

      SetCursorOffset(75);

      SetCursorLength(95);

      // Errors are set to be ignored for the append pass, which reports progress between 75 and
      // 95.
      SetIgnoreErrors(true);

      appender.SetCursor(GetCursor());

      appender.CopySettings(this);

      appender.AppendSignature(this, signaturePath.ToText(), signatureRelationship, GetPreserveWhitespace(), GetNormalizeLineEndings(), signature, certificate, signedBytes);

    }

  }
}
