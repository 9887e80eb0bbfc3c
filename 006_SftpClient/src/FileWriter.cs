/*
 * Constructors choose Create or Append mode and a sharing mode for write-only access, defaulting
 * to no append and FileShare.None.
 */
using System;
using System.IO;

namespace SftpClient {
  internal sealed class FileWriter : FileStreamBase {
    internal FileWriter(string path) : this(path, false) { }
    internal FileWriter(string path, bool append) : this(path, append, FileShare.None) { }
    internal FileWriter(string path, bool append, System.IO.FileShare share) {
      // Any exception becomes an IOException with the same message, keeping the original as
      // InnerException.
      try { M = FileStreamFactory.q(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share); } catch (System.Exception ex) { throw new System.IO.IOException(ex.Message, ex); }
    }
  }
}
