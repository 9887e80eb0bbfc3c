/*
 * A record describing one found SQL Server instance. Values come in through the positional
 * constructor or init accessors and are kept in private readonly fields, so they cannot change
 * after the object is built. Being a record, two instances with equal field values compare equal.
 * Deconstruct returns all six values in constructor order for tuple-style unpacking.
 */
#nullable disable
#region namespace
#endregion

namespace Bradeto.Common.Database
{
	/// <summary>
	/// Information about one SQL Server instance found: server name, instance name,
	/// whether it is clustered, version, TCP port and named pipe.
	/// </summary>
	public record SqlInstance
	{
		/// <summary>
		/// Backing fields for the init-only properties below; readonly means they can be set only
		/// in the constructor or an object initializer.
		/// </summary>
		private readonly string ClassSqlServerName;
		private readonly string ClassSqlInstanceName;
		private readonly bool ClassIsClustered;
		private readonly string ClassSqlServerVersion;
		private readonly int ClassTCPPort;
		private readonly string ClassNamedPipe;

		/// Constructor with member values
		public SqlInstance(string ServerName, string InstanceName, bool IsClustered, string Version, int TcpPort, string NamedPipe)
		{
			ClassSqlServerName = ServerName;
			ClassSqlInstanceName = InstanceName;
			ClassIsClustered = IsClustered;
			ClassSqlServerVersion = Version;
			ClassTCPPort = TcpPort;
			ClassNamedPipe = NamedPipe;
		}

		public string ServerName { get => ClassSqlServerName; init => ClassSqlServerName = value; }
        public string InstanceName { get => ClassSqlInstanceName; init => ClassSqlInstanceName = value; }
        public bool IsClustered { get => ClassIsClustered; init => ClassIsClustered = value; }
        public string Version { get => ClassSqlServerVersion; init => ClassSqlServerVersion = value; }
        public int TcpPort { get => ClassTCPPort; init => ClassTCPPort = value; }
        public string NamedPipe { get => ClassNamedPipe; init => ClassNamedPipe = value; }

		/// <summary>
		/// Lets callers write var (server, instance, _, _, port, _) = inst; the out parameters
		/// follow the constructor order.
		/// </summary>
		public void Deconstruct(out string ServerName, out string InstanceName, out bool IsClustered, out string Version, out int TcpPort, out string NamedPipe)
		{
			ServerName = this.ServerName;
			InstanceName = this.InstanceName;
			IsClustered = this.IsClustered;
			Version = this.Version;
			TcpPort = this.TcpPort;
			NamedPipe = this.NamedPipe;
		}
    }
}
