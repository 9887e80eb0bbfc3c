using System;
using System.IO.Pipes;

namespace WelvoNor
{
    /// <summary>
    /// The "offline" part of a PipeCommand: add, remove or refresh a file's offline state.
    /// </summary>
    public class OfflineCommand
    {
        public string Option { get; set; }
        public string FileSpec { get; set; }
        public bool ApplySubdirectories { get; set; }
    }

    /// <summary>
    /// Client side of PipeServer: sends one command on the named pipe and reads the response,
    /// with the same StreamString framing.
    /// </summary>
    public class PipeClient
    {
        public int ConnectTimeout { get; set; } = 5000;

        /// <summary>
        /// False when the pipe can't be reached (the site is not mounted) or the exchange fails.
        /// An empty response means the server sent none.
        /// </summary>
        public bool SendCommand(string pipeName, string command, out string response)
        {
            response = string.Empty;
            try
            {
                using (var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    pipeClient.Connect(ConnectTimeout);
                    var ss = new StreamString(pipeClient);
                    ss.WriteString(command);
                    response = ss.ReadString();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Pipe '" + pipeName + "': " + ex.Message);
                return false;
            }
        }
    }
}
