using System;
using System.Globalization;
namespace App.Crypto {
	// A packet made of a version number and a length-prefixed payload.
	internal class VersionedPacket {
		public const int Tag0 = 0;
		public const int Tag1 = 1;
		public const int Tag2 = 2;
		public const int Tag3 = 3;
		public const int Tag4 = 4;
		public const int Tag5 = 5;
		public const int Tag6 = 6;
		public const int Tag7 = 7;
		public const int Tag8 = 8;
		public const int Tag9 = 9;
		public const int Tag10 = 10;
		public int Version;
		public byte[] Payload = Platform._Qu;
		// reads a packet from the given reader.
		internal VersionedPacket(PacketReader reader) {
			// The version is read first, then the length, then exactly that many payload bytes,
			// matching the order Serialize writes.
			Version = reader._yrA();
			int length = reader._yrA();
			Payload = reader._iyA(length);
		}
		public VersionedPacket() {
			Version = 0;
		}
		public VersionedPacket(int version, byte[] payload) {
			Version = version;
			Payload = payload;
		}
		// writes the packet for sending.
		public byte[] Serialize() {
			PacketWriter writer = new PacketWriter();
			writer._xo(Version);
			// A null payload is written as length 0 with no bytes, so it reads back as an empty
			// payload.
			int length = (Payload == null) ? 0 : Payload.Length;
			writer._xo(length);
			if (length > 0) {
				writer._KTb(Payload);
			}
			return writer._Xt();
		}
	}
	// A record of a type, a key, flags, data and a signature.
	internal class BinaryRecord {
		public int Type;
		public byte[] Key;
		public int Flags;
		public byte[] Data;
		public byte[] Signature;
		// writes the record for sending.
		public byte[] Serialize() {
			PacketWriter writer = new PacketWriter();
			writer._oJC(Type);
			// Each byte field is written as a length followed by its bytes. A null field is
			// written as length 0 with no bytes.
			int keyLength = (Key == null) ? 0 : Key.Length;
			writer._oJC(keyLength);
			if (keyLength > 0) {
				writer._KTb(Key);
			}
			writer._oJC(Flags);
			int dataLength = (Data == null) ? 0 : Data.Length;
			writer._oJC(dataLength);
			if (dataLength > 0) {
				writer._KTb(Data);
			}
			int signatureLength = (Signature == null) ? 0 : Signature.Length;
			writer._oJC(signatureLength);
			if (signatureLength > 0) {
				writer._KTb(Signature);
			}
			return writer._Xt();
		}
		public BinaryRecord() {
		}
	}
}
