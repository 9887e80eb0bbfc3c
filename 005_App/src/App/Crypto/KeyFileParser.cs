/*
 * Decodes key and certificate material from several encodings into caller-supplied lists and
 * hashtables: a length-prefixed ECDSA key blob, XML with RSA, DSA or X509 elements, PEM armored
 * blocks, and a colon-header key file whose public and private parts span a stated number of
 * lines. PEM reading is a line-driven state machine built on ReadLine, SkipWhitespace,
 * IsBase64Line and ParseHeaders. When the first dashed line runs to the end of the input, it
 * restarts on text rebuilt by NormalizePemText. GetPemBlock wraps that machine to fetch one
 * labeled block, and SaveKey forwards to SaveKeyInternal with its last three arguments null.
 */
using System;
using System.Collections;
using System.Globalization;
using SharedCore;

namespace App.Crypto
{
internal partial class KeyFileParser
{
public static EcDsaKeyPair DecodeEcdsaKey(byte[] encoded)
{
    var reader = new SshDataReader(encoded);
    // The leading 32-bit value is read only to move past it; its value is never used.
    reader.ReadInt32();
    // The first nested blob holds a string, which is skipped, then the bytes that build the
    // EcCurveOrder.
    var fieldReader = new SshDataReader(reader.ReadBytes());
    fieldReader.ReadString();
    var field = new EcCurveOrder(new BigNumberValue(1, fieldReader.ReadBytes()));
    var curveReader = new SshDataReader(reader.ReadBytes());
    var a = new BigNumberValue(1, curveReader.ReadBytes());
    var b = new BigNumberValue(1, curveReader.ReadBytes());
    byte[] seed = null;
    // Any bytes left in the curve blob after a and b become the seed; with none left, seed stays
    // null.
    if (!curveReader.IsAtEnd())
    {
        seed = curveReader.ReadRemaining();
    }
    EcCurveParams curveParams = new EcCurveParams(field, a, b, seed);
    var pointBytes = reader.ReadBytes();
    // The point is split into equal halves after a one-byte prefix, e.g. 65 bytes give coordLength
    // 32, x from bytes 1..32 and y from bytes 33..64.
    int coordLength = (pointBytes.Length - 1) / 2;
    var x = new byte[coordLength];
    var y = new byte[coordLength];
    // Only the uncompressed form with prefix 4 is accepted; any other prefix throws before the
    // coordinates are used.
    if (pointBytes[0] == 4)
    {
        ArrayCopy.Copy(pointBytes, 1, x, 0, coordLength);
        ArrayCopy.Copy(pointBytes, 1 + coordLength, y, 0, coordLength);
    }
    else
    {
        throw new EngineException("Unsupported ECPoint format.");
    }
    EcPointValue point = new EcPointValue(new BigNumberValue(1, x), new BigNumberValue(1, y));
    var privateKey = new BigNumberValue(1, reader.ReadBytes());
    // Without a trailing 32-bit value the key version defaults to 1.
    int keyVersion = 1;
    if (!reader.IsAtEnd())
    {
        keyVersion = reader.ReadInt32();
    }
    return new EcDsaKeyPair(curveParams, point, privateKey, keyVersion);
}

/// <summary>
/// Throws error 271 if the text contains none of the three element names, or if the tree walk finds
/// no certificate and no key.
/// </summary>
public static void ParseXmlKeyValue(string xml, ObjectList certificates, ObjectList keys)
{
    if (xml.IndexOf("DSAKeyValue", StringComparison.Ordinal) >= 0 || xml.IndexOf("RSAKeyValue", StringComparison.Ordinal) >= 0 || xml.IndexOf("X509Data", StringComparison.Ordinal) >= 0)
    {
        var navigator = new XmlNodeNavigator(null, new object());
        navigator.EnableTree(true);
        navigator.Parse(xml);
        // Depth-first walk using the list as a stack; children are pushed in order and popped from
        // the end, so later siblings are visited first and results come out in reverse sibling
        // order.
        ObjectList pending = new ObjectList();
        if (navigator.Root != null)
        {
            pending.Add(navigator.Root);
        }
        while (pending.Size() > 0)
        {
            var node = (XmlNodeItem)pending.ItemAt(pending.Size() - 1);
            pending.RemoveAt(pending.Size() - 1);
            // A node with a recognised name is not descended into; only other nodes push their
            // children.
            if (node.IsNamed("X509Data"))
            {
                // One X509Certificate child per X509Data is taken, and its text is decoded from
                // base64.
                var certificateNode = node.FindChild("X509Certificate");
                if (certificateNode != null)
                {
                    certificates.Add(new CertificateReference(ByteArrayHelper.FromBase64(certificateNode.GetText())));
                }
            }
            else if (node.IsNamed("RSAKeyValue"))
            {
                var rsaKey = new KeyDocument();
                // Key type 1 marks RSA here and 2 marks DSA; children with other names are
                // ignored, and missing children leave that parameter unset.
                rsaKey.KeyType = 1;
                for (int i = 0; i < node.ChildCount(); i++)
                {
                    var child = node.GetChild(i);
                    if (child.IsNamed("Modulus"))
                    {
                        rsaKey.RsaParameters.Modulus = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("Exponent"))
                    {
                        rsaKey.RsaParameters.Exponent = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("D"))
                    {
                        rsaKey.RsaParameters.D = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("P"))
                    {
                        rsaKey.RsaParameters.P = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("Q"))
                    {
                        rsaKey.RsaParameters.Q = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("InverseQ"))
                    {
                        rsaKey.RsaParameters.InverseQ = ByteArrayHelper.FromBase64(child.GetText());
                    }
                }
                keys.Add(rsaKey);
            }
            else if (node.IsNamed("DSAKeyValue"))
            {
                var dsaKey = new KeyDocument();
                dsaKey.KeyType = 2;
                for (int i = 0; i < node.ChildCount(); i++)
                {
                    var child = node.GetChild(i);
                    if (child.IsNamed("P"))
                    {
                        dsaKey.DsaParameters.P = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("Q"))
                    {
                        dsaKey.DsaParameters.Q = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("G"))
                    {
                        dsaKey.DsaParameters.G = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("Y"))
                    {
                        dsaKey.DsaParameters.Y = ByteArrayHelper.FromBase64(child.GetText());
                    }
                    else if (child.IsNamed("X"))
                    {
                        dsaKey.DsaParameters.X = ByteArrayHelper.FromBase64(child.GetText());
                    }
                }
                keys.Add(dsaKey);
            }
            else
            {
                for (int i = 0; i < node.ChildCount(); i++)
                {
                    pending.Add(node.GetChild(i));
                }
            }
        }
        // The substring test can pass on text with no matching element, e.g. the name inside a
        // comment, so the walk's result is checked again.
        if (certificates.Size() <= 0 && keys.Size() <= 0)
        {
            throw new EngineException(271, "Cannot open certificate store: XML encoding method is unknown.");
        }
    }
    else
    {
        throw new EngineException(271, "Cannot open certificate store: XML encoding method is unknown.");
    }
}

/// <summary>
/// Returns the first non-null entry whose subject passes NamesMatch, raw or through NormalizeName.
/// Otherwise it returns the first entry whose subject contains the search text case-insensitively,
/// or -1. E.g. subject "beta" against entries [null, "CN=Alpha", "CN=Beta"] returns 2 through the
/// contains test if NamesMatch rejects both.
/// </summary>
public static int FindCertificateIndex(ObjectList entries, string subject)
{
    if (entries.Size() == 0)
    {
        return -1;
    }
    int partialMatch = -1;
    for (int index = 0; index < entries.Size(); index++)
    {
        if (entries.ItemAt(index) != null)
        {
            string entrySubject = DecodeName(((CertificateEntry)entries.ItemAt(index)).Certificate.Info.Subject.RawData);
            // A null, empty or "*" subject selects the first non-null entry.
            if (subject == null || subject.Length == 0 || subject.Equals("*"))
            {
                return index;
            }
            if (NamesMatch(entrySubject, subject) || NamesMatch(NormalizeName(entrySubject), NormalizeName(subject)))
            {
                return index;
            }
            // Only the earliest partial match is kept; later ones are ignored, while an exact
            // match later still wins.
            if (partialMatch < 0)
            {
                if (entrySubject.ToLower(CultureInfo.InvariantCulture).Contains(subject.ToLower(CultureInfo.InvariantCulture)) || NormalizeName(entrySubject).ToLower(CultureInfo.InvariantCulture).Contains(NormalizeName(subject.ToLower(CultureInfo.InvariantCulture))))
                {
                    partialMatch = index;
                }
            }
        }
    }
    return partialMatch;
}

/// <summary>
/// Passes the line out through a one-element array and returns the index after its terminator. CRLF
/// is consumed as two characters, a lone CR or LF as one, and at the end of text the end index is
/// returned. E.g. "ab\r\ncd" from 0 gives "ab" and returns 4.
/// </summary>
private static int ReadLine(string text, int start, string[] line)
{
    line[0] = "";
    int end = start;
    for (; end < text.Length && (text[end] != '\r' && text[end] != '\n'); end++)
    {
    }
    line[0] = ByteArrayHelper.SubstringRange(text, start, end);
    if (end + 1 < text.Length && text[end] == '\r' && text[end + 1] == '\n')
    {
        return end + 2;
    }
    if (end < text.Length)
    {
        return end + 1;
    }
    return end;
}

/// <summary>
/// Accepts only A-Z, a-z, 0-9, '+' and '/', with '=' allowed only as the last character or the last
/// two. An empty line returns true, which ParsePemBlocks relies on to treat blank lines as body.
/// E.g. "QQ==" is true and "Q=Q" is false.
/// </summary>
private static bool IsBase64Line(string line)
{
    for (int i = 0; i < line.Length; i++)
    {
        char c = line[i];
        if (c != '/' && c != '+')
        {
            if (c < '0' || c > '9')
            {
                if (c < 'a' || c > 'z')
                {
                    if (c < 'A' || c > 'Z')
                    {
                        if (c == '=' && i + 1 == line.Length)
                        {
                            return true;
                        }
                        if (c == '=' && i + 2 == line.Length && line[i + 1] == '=')
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
        }
    }
    return true;
}

private static int SkipWhitespace(string text, int pos)
{
    // Returns text.Length when only whitespace remains.
    for (; pos < text.Length && (text[pos] == ' ' || (text[pos] == '\t' || (text[pos] == '\r' || text[pos] == '\n'))); pos++)
    {
    }
    return pos;
}

/// <summary>
/// Parses "Name: value" lines joined by CRLF, as ParsePemBlocks builds its buffer. It returns null
/// rather than an empty table when nothing is parsed.
/// </summary>
private static Hashtable ParseHeaders(string text)
{
    var headers = new Hashtable();
    if (text != null && text.Length > 0)
    {
        int pos = 0;
        while (pos < text.Length && text.IndexOf(':', pos) > 0)
        {
            string name = "";
            string value = "";
            for (; text[pos] != ':'; pos++)
            {
                name += text[pos].ToString();
            }
            // Skips the colon; the name and value are trimmed only after the whole header is read.
            pos++;
            while (pos < text.Length && text[pos] == ' ')
            {
                pos++;
            }
            while (pos < text.Length && text[pos] != '\r')
            {
                // A backslash followed by CRLF joins the value with the next line, e.g. "a\\\r\nb"
                // yields "ab".
                if (text[pos] == '\\' && pos + 2 < text.Length && text[pos + 1] == '\r' && text[pos + 2] == '\n')
                {
                    pos += 3;
                }
                else
                {
                    value += text[pos].ToString();
                    pos++;
                }
            }
            // Steps over the CRLF that ends this header.
            pos += 2;
            name = name.Trim();
            value = value.Trim();
            BlockCopier.Put(headers, name, value);
        }
    }
    if (headers.Count <= 0)
    {
        return null;
    }
    return headers;
}

/// <summary>
/// Rebuilds single-line PEM into header, body and footer lines joined by CRLF. It returns "" if
/// either dash run is missing, the text does not end in dashes, or the BEGIN and END labels differ.
/// E.g. "-----BEGIN X-----QUJD-----END X-----" gives "-----BEGIN X-----\r\nQUJD\r\n-----END
/// X-----".
/// </summary>
public static string NormalizePemText(string text)
{
    var builder = new TextBuilder();
    text = text.Trim();
    if (!text.StartsWith("----", StringComparison.Ordinal))
    {
        return "";
    }
    // Searching from 4 finds the dashes after the label, so the header keeps working whether it
    // opens with four or five dashes.
    int pos = text.IndexOf("----", 4, StringComparison.Ordinal);
    if (pos < 0)
    {
        return "";
    }
    pos += 4;
    string beginLabel = ByteArrayHelper.SubstringRange(text, 0, pos).Replace('-', ' ').Replace('\t', ' ').Replace("BEGIN", "").Trim();
    // With five closing dashes, the fifth belongs to the header and is stepped over before the
    // body starts.
    if (pos < text.Length && text[pos] == '-')
    {
        pos++;
    }
    builder.Append(ByteArrayHelper.SubstringRange(text, 0, pos)).Append("\r\n");
    int end = text.IndexOf("----", pos, StringComparison.Ordinal);
    if (end < 0)
    {
        return "";
    }
    builder.Append(ByteArrayHelper.SubstringRange(text, pos, end)).Append("\r\n");
    string footer = ByteArrayHelper.SubstringFrom(text, end);
    if (!footer.EndsWith("----", StringComparison.Ordinal))
    {
        return "";
    }
    if (!beginLabel.Equals(footer.Replace('-', ' ').Replace('\t', ' ').Replace("END", "").Trim()))
    {
        return "";
    }
    builder.Append(footer);
    return builder.GetString();
}

/// <summary>
/// Appends each block at the same index to labels, headerTables and contents; headerTables holds
/// null when a block has no headers. Parsing stops at the first malformed line, but blocks already
/// added stay, and the result is true if any were found.
/// </summary>
public static bool ParsePemBlocks(string text, ObjectList labels, ObjectList headerTables, ObjectList contents)
{
    int pos = 0;
    int length = text.Length;
    int state = 0;
    string label = "";
    Hashtable headers = null;
    byte[] data = null;
    string[] line = new string[] { "" };
    string dashes = "";
    string error = null;
    TextBuffer buffer = null;
    while (pos < length)
    {
        if (state == 0)
        {
            label = "";
            dashes = "";
            pos = SkipWhitespace(text, pos);
            pos = ReadLine(text, pos, line);
            line[0] = line[0].Trim();
            // Lines that are not wrapped in dashes are skipped while seeking a begin line.
            if (!line[0].StartsWith("----", StringComparison.Ordinal) || !line[0].EndsWith("----", StringComparison.Ordinal))
            {
                continue;
            }
            // A dashed line that ends the input means the whole PEM may be on one line, so the
            // _mUb branch reparses text rebuilt by NormalizePemText.
            if (pos == text.Length)
            {
                pos = 0;
                state = _mUb;
                continue;
            }
            state = 1;
        }
        // Not chained to the state 0 branch, so a begin line found above is examined in the same
        // pass.
        if (state == 1)
        {
            string beginLine = line[0];
            for (int i = 0; i < beginLine.Length && beginLine[i] == '-'; i++)
            {
                dashes += beginLine[i].ToString();
            }
            // The begin line must open and close with the same run of four or five dashes, and the
            // END line must use the same run.
            if (dashes.Length == 4 || dashes.Length == 5)
            {
                if (beginLine.EndsWith(dashes, StringComparison.Ordinal))
                {
                    beginLine = ByteArrayHelper.SubstringRange(beginLine, dashes.Length, beginLine.Length - dashes.Length).Trim();
                    if (beginLine.StartsWith("BEGIN ", StringComparison.Ordinal))
                    {
                        label = ByteArrayHelper.SubstringFrom(beginLine, "BEGIN ".Length).Trim();
                        state = 2;
                        continue;
                    }
                }
            }
            error = "Invalid begin: " + beginLine;
        }
        else if (state == 2)
        {
            // Peeks at the first body line without moving pos, so state 3 or 4 reads it again.
            ReadLine(text, pos, line);
            line[0] = line[0].Trim();
            buffer = new TextBuffer();
            headers = null;
            if (IsBase64Line(line[0]))
            {
                state = 4;
            }
            else if (line[0].Contains(":"))
            {
                state = 3;
            }
            else
            {
                error = "Invalid PEM line: " + line[0];
            }
        }
        else if (state == 3)
        {
            pos = ReadLine(text, pos, line);
            line[0] = line[0].Trim();
            if (line[0].Length > 0)
            {
                // A line passing the base64 test ends the headers and becomes the first body line,
                // unless the buffer holds a backslash, which marks a continuation.
                if (!buffer.Contains("\\") && IsBase64Line(line[0]))
                {
                    headers = ParseHeaders(buffer.GetText());
                    buffer.SetText(line[0]);
                    state = 4;
                }
                else
                {
                    if (buffer.Length() > 0)
                    {
                        buffer.Append("\r\n");
                    }
                    buffer.Append(line[0]);
                }
            }
            else
            {
                // A blank line ends the headers, and the body starts empty.
                headers = ParseHeaders(buffer.GetText());
                buffer.Clear();
                state = 4;
            }
        }
        else if (state == 4 || state == 5)
        {
            if (state == 4)
            {
                pos = ReadLine(text, pos, line);
                line[0] = line[0].Trim();
                if (IsBase64Line(line[0]))
                {
                    buffer.Append(line[0]);
                }
                else
                {
                    // The first line that fails the base64 test ends the body; the same line is
                    // then checked as the END line in this pass.
                    data = ByteArrayHelper.FromBase64(buffer.ToString());
                    state = 5;
                }
            }
            if (state == 5)
            {
                string endLine = line[0];
                if (endLine.StartsWith(dashes, StringComparison.Ordinal) && endLine.EndsWith(dashes, StringComparison.Ordinal))
                {
                    endLine = ByteArrayHelper.SubstringRange(endLine, dashes.Length, endLine.Length - dashes.Length).Trim();
                    // The END label must equal the BEGIN label exactly, or parsing stops with an
                    // error.
                    if (endLine.Equals("END " + label))
                    {
                        labels.Add(label);
                        headerTables.Add(headers);
                        contents.Add(data);
                        state = 0;
                        continue;
                    }
                }
                error = "Invalid end: " + endLine;
            }
        }
        else if (state == _mUb)
        {
            // If normalizing fails, text becomes empty and the loop ends with no blocks added.
            text = NormalizePemText(text);
            pos = 0;
            length = text.Length;
            state = 0;
        }
        if (error != null)
        {
            break;
        }
    }
    return labels.Size() > 0;
}

public static byte[] GetPemBlock(string text, string label)
{
    // The substring test skips a full parse when the label cannot be present; the first parsed
    // block with exactly this label is returned.
    if (text.Contains("BEGIN " + label) && text.Contains("END " + label))
    {
        var labels = new ObjectList();
        var headerTables = new ObjectList();
        var contents = new ObjectList();
        if (!ParsePemBlocks(text, labels, headerTables, contents))
        {
            return null;
        }
        for (int i = 0; i < labels.Size(); i++)
        {
            if (label.Equals(labels.ItemAt(i)))
            {
                return (byte[])contents.ItemAt(i);
            }
        }
    }
    return null;
}

/// <summary>
/// Stores every trimmed "name: value" line in fields. The line counts given for the public and
/// private parts pull that many following lines, trimmed and joined without separators, into blobs
/// under "Public" and "Private". It returns true only if the required fields exist, the key type is
/// one of those listed, and the encryption name is accepted for that version.
/// </summary>
public static bool ParsePuttyKeyFile(string text, Hashtable fields, Hashtable blobs)
{
    int pos = 0;
    int length = text.Length;
    string[] line = new string[] { "" };
    while (pos < length)
    {
        pos = ReadLine(text, pos, line);
        line[0] = line[0].Trim();
        if (line[0].Contains(":"))
        {
            int colon = line[0].IndexOf(":", StringComparison.Ordinal);
            string name = line[0].Substring(0, colon).Trim();
            string value = line[0].Substring(colon + 1).Trim();
            BlockCopier.Put(fields, name, value);
            if (name.Equals("Public-Lines"))
            {
                // int.Parse throws on a non-numeric count; the counted lines are taken as blob
                // text even if they contain a colon. E.g. a count of 2 followed by "AAAA" and
                // "BBBB" stores "AAAABBBB".
                int lineCount = int.Parse(value);
                string publicBlob = "";
                for (int i = 0; i < lineCount; i++)
                {
                    pos = ReadLine(text, pos, line);
                    line[0] = line[0].Trim();
                    publicBlob += line[0];
                }
                BlockCopier.Put(blobs, "Public", publicBlob);
            }
            if (name.Equals("Private-Lines"))
            {
                int lineCount = int.Parse(value);
                string privateBlob = "";
                for (int i = 0; i < lineCount; i++)
                {
                    pos = ReadLine(text, pos, line);
                    line[0] = line[0].Trim();
                    privateBlob += line[0];
                }
                BlockCopier.Put(blobs, "Private", privateBlob);
            }
        }
    }
    // The version 3 header is checked first, so it wins if an older version header is also
    // present.
    if (fields.ContainsKey("PuTTY-User-Key-File-3"))
    {
        if (!fields.ContainsKey("Encryption") || !fields.ContainsKey("Comment") || !fields.ContainsKey("Public-Lines") || !fields.ContainsKey("Private-Lines") || !fields.ContainsKey("Private-MAC"))
        {
            return false;
        }
        string keyType = (string)BlockCopier.Get(fields, "PuTTY-User-Key-File-3");
        if (!keyType.Equals(SshRsaKeyType) && !keyType.Equals("ssh-dsa") && !keyType.Equals(SshDssKeyType) && !keyType.Equals(SshEd25519KeyType) && !keyType.Equals(SshEd448KeyType) && !keyType.Equals(EcdsaNistP256KeyType) && !keyType.Equals(EcdsaNistP384KeyType) && !keyType.Equals(EcdsaNistP521KeyType))
        {
            return false;
        }
        string encryption = (string)BlockCopier.Get(fields, "Encryption");
        // Under version 3, aes256-cbc also needs Key-Derivation and all four Argon2 fields, "none"
        // needs nothing more, and any other encryption name falls through to false.
        if (encryption.Equals("aes256-cbc"))
        {
            return fields.ContainsKey("Key-Derivation") && fields.ContainsKey("Argon2-Memory") && fields.ContainsKey("Argon2-Passes") && fields.ContainsKey("Argon2-Parallelism") && fields.ContainsKey("Argon2-Salt");
        }
        if (encryption.Equals("none"))
        {
            return true;
        }
    }
    else if (fields.ContainsKey("PuTTY-User-Key-File-1") || fields.ContainsKey("PuTTY-User-Key-File-2"))
    {
        if (!fields.ContainsKey("Encryption") || !fields.ContainsKey("Comment") || !fields.ContainsKey("Public-Lines") || !fields.ContainsKey("Private-Lines") || !fields.ContainsKey("Private-MAC"))
        {
            return false;
        }
        string keyType = fields.ContainsKey("PuTTY-User-Key-File-1") ? (string)BlockCopier.Get(fields, "PuTTY-User-Key-File-1") : (string)BlockCopier.Get(fields, "PuTTY-User-Key-File-2");
        if (!keyType.Equals(SshRsaKeyType) && !keyType.Equals("ssh-dsa") && !keyType.Equals(SshDssKeyType) && !keyType.Equals(SshEd25519KeyType) && !keyType.Equals(SshEd448KeyType) && !keyType.Equals(EcdsaNistP256KeyType) && !keyType.Equals(EcdsaNistP384KeyType) && !keyType.Equals(EcdsaNistP521KeyType))
        {
            return false;
        }
        string encryption = (string)BlockCopier.Get(fields, "Encryption");
        // Versions 1 and 2 accept aes256-cbc or none without any key-derivation fields.
        if (encryption.Equals("aes256-cbc") || encryption.Equals("none"))
        {
            return true;
        }
    }
    return false;
}

public static void SaveKey(KeyStoreInfo keyStore, byte[] data, string value)
{
    // Passes null for the three extra arguments of SaveKeyInternal.
    SaveKeyInternal(keyStore, data, value, null, null, null);
}
}
}
