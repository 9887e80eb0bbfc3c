/*
 * Opens a file for writing into the stream field inherited from StreamAdapter; all constructors
 * chain to the three-argument one.
 */
namespace FileRecording
{
	using System;
	using System.IO;
	
	internal class FileOutputStream:StreamAdapter
	{
		internal FileOutputStream(FileHandle file) : this(file.GetPath(), false)
		{ }
		
		internal FileOutputStream(FileHandle file, bool append) : this(file.GetFullPath(), append)
		{ }
		
		internal FileOutputStream(System.String path) : this(path, false)
		{ }
		
		/// <summary>
		/// Defaults to FileShare.None, blocking other opens of the file.
		/// </summary>
		internal FileOutputStream(System.String path, bool append) : this(path, append, System.IO.FileShare.None)
		{ }
		
		internal FileOutputStream(System.String path, bool append, System.IO.FileShare share)
		{
			try
			{
				// Append writes after existing content; Create truncates it.
				stream = FileHandle.OpenFile(path, append?System.IO.FileMode.Append:System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			}
			catch (System.Exception ex)
			{
				// Any failure surfaces as IOException wrapping the original.
				throw new System.IO.IOException(ex.Message, ex);
			}
		}
	}
}
