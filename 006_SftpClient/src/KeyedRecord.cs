using System.Security;
namespace SftpClient
{
	/// <summary>
	/// Adds nothing to KeyStoreException; the code and message go straight to the base constructor.
	/// </summary>
	internal sealed class KeyedRecord : KeyStoreException
	{
		///<summary>Initializes a new instance of the class.</summary>
		public KeyedRecord(int code, string message) : base(code, message)
		{

		}

	}
} // namespace SftpClient
