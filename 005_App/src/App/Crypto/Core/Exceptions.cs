using System;

namespace App.Crypto {
	/// <summary>The engines' error: a numeric code with a description.</summary>
	internal class EngineException : Exception {
		private int code;

		public EngineException(string message) : this(0, message) { }
		public EngineException(int code, string message) : base(message) { this.code = code; }
		public EngineException(Exception inner, int code, string message) : base(message, inner) { this.code = code; }
		public EngineException(CryptoFailure failure) : this(failure, failure.GetCode(), failure.Message) { }

		public int GetCode() { return code; }
		public int Code() { return code; }
		public string GetDescription() { return Message; }

		/// <summary>The message of any exception, or its type name when it has none.</summary>
		public static string GetMessage(Exception e) { return (e.Message != null && e.Message.Length > 0) ? e.Message : e.GetType().Name; }
	}

	/// <summary>A failure inside a cipher or hash.</summary>
	internal class CryptoFailure : Exception {
		private int code;
		public CryptoFailure(int code, string message) : base(message) { this.code = code; }
		public int GetCode() { return code; }
	}

	/// <summary>A component licence check refused.</summary>
	internal class LicenseException : Exception {
		public LicenseException(string message) : base(message) { }
	}

	/// <summary>
	/// Licence checks of the components. A component is licensed by a runtime licence key, or by a
	/// development licence installed on the machine. Neither exists for this program and there is no
	/// way to issue one, so every check refuses with a LicenseException and no runtime key can be
	/// derived. The components then go on as their own code says.
	/// </summary>
	internal static class LicenseManager {
		private static string Refusal(int product, Type component, string runtimeKey) {
			if (runtimeKey == null || runtimeKey.Length == 0) {
				return "No runtime license was given and no development license for " + component.Name + " (product " + product + ") is installed.";
			}
			return "The runtime license given for " + component.Name + " (product " + product + ") is not valid.";
		}

		public static void CheckLicense(int product, Type component, string runtimeKey) {
			throw new LicenseException(Refusal(product, component, runtimeKey));
		}

		public static void InitLicense(int product, Type component, string runtimeKey) {
			CheckLicense(product, component, runtimeKey);
		}
		public static void _zyA(int product, Type component, string runtimeKey) { CheckLicense(product, component, runtimeKey); }
		public static string _3jA(int product, Type component, ref int status) { return GetRuntimeLicense(product, component, ref status); }
		public static string _UKb(int product, Type component, string runtimeKey, string extra) { return GetLicenseInfo(product, component, runtimeKey, extra); }

		/// <summary>A runtime key comes from an installed development licence; there is none.</summary>
		public static string GetRuntimeLicense(int product, Type component, ref int status) {
			status = -1;
			throw new LicenseException(Refusal(product, component, ""));
		}

		public static string GetLicenseInfo(int product, Type component, string runtimeKey, string extra) {
			return "Unlicensed: " + Refusal(product, component, runtimeKey);
		}
	}

	/// <summary>The identifier of this machine that Config("NodeID") reports.</summary>
	internal static class NodeInfo {
		public static string GetNodeId() { return Environment.MachineName; }
		public static string _NJA() { return GetNodeId(); }
	}

	/// <summary>Configuration by name=value strings.</summary>
	internal interface IComponentConfig {
		string Config(string configurationString);
	}

	/// <summary>The events that every component receives from its engine.</summary>
	internal interface IAsyncComponent {
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireLog(int logLevel, string message, string logType);
		void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone);
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
		void FireSSLStatus(string message);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}

	/// <summary>The Box component's own events.</summary>
	internal interface IBoxEvents : IAsyncComponent {
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireMetadataList(string name, string value, int valueType, string containerScope, string containerSchema, string resourceId);
		void FireResourceList(string id, string name, string description, int resourceType, string createdTime, string modifiedTime, long size, string versionId, string eTag, string hash, bool trashed, string sharedLink);
	}

	/// <summary>The Dropbox component's own events.</summary>
	internal interface ICloudComponent : IAsyncComponent {
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int accessType, string revision, string hash, bool deleted);
		void FireSharedLinkList(string url, string name, string id, string path, int resourceType, int visibility, string expires);
	}

	/// <summary>Marks a component that roots a synchronised folder tree; it has no members.</summary>
	internal interface ISyncRootProvider {
	}
}

namespace App.Crypto {
	/// <summary>Base of the engines' cloneable key and credential records.</summary>
	internal abstract class AsymmetricKeyBase : ICloneable {
		public abstract object Clone();
	}
}
