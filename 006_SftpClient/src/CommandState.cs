/*
 * Plain mutable holder for one command's settings and results: enabled and running flags, byte
 * count, output, text, error, details and file path.
 */
namespace SftpClient
{
	internal sealed class CommandState
	{
		public bool IsEnabled = true;

		public long ByteCount = 0L;

		public CommandOutput Output = null;

		public string CommandText = "";

		public string ErrorMessage = "";

		public string Details = "";

		public string FilePath = "";

		public bool IsRunning = false;
	}
}
