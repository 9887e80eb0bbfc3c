using System;

namespace App.Crypto {
	/// <summary>The engine's members under the other names that the Ibmstorage component calls them by.</summary>
	internal abstract partial class TransferHandlerBase<TBucket, TObject, TPart> {
		public int _1gA() { return GetEncryptionAlgorithm(); }
		public void _2BA(int v) { SetEncryptionAlgorithm(v); }
		public void _2gC() { Reset(); }
		public void _3bB() { UpdateBucketACL(); }
		public void _5KA(string objectName) { UpdateObjectACL(objectName); }
		public object _6DC() { return GetSyncRoot(); }
		public ProxyCredential _73A() { return GetProxy(); }
		public string _7Dc() { return GetBucketLocation(); }
		public string _7fC() { return GetCharset(); }
		public void _81B(string v) { SetObjectDelimiter(v); }
		public string _8F() { return GetObjectPrefix(); }
		public string _8XA() { return GetAccessKey(); }
		public void _8fC(string v) { SetOtherHeaders(v); }
		public void _8jA() { CreateBucket(); }
		public void _91b(string v) { SetEncryptionPassword(v); }
		public string _9aA() { return GetLocalFile(); }
		public void _BfC() { ListMultipartUploads(); }
		public string _Bmb() { return GetVersionId(); }
		public void _CKA(string v) { SetRegion(v); }
		public string _D1b() { return GetSecretKey(); }
		public void _DdA(string v) { SetPartMarker(v); }
		public string _EG(string configurationString) { return Config(configurationString); }
		public void _Eoc() { ResetHeaders(); }
		public void _Es(string objectName) { CreateObject(objectName); }
		public void _FT(bool v) { SetOverwrite(v); }
		public void _G2A(SharedCore.StreamAdapter v) { SetUploadStream(v); }
		public bool _GZB() { return GetVersioningEnabled(); }
		public void _HwA(FirewallSettings v) { SetFirewall(v); }
		public byte[] _I8() { return GetObjectData(); }
		public void _JIC(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) { CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId); }
		public void _Jvc() { DoEvents(); }
		public string _Kcc() { return GetLocalHost(); }
		public SharedCore.ObjectList _L0B() { return GetQueryParams(); }
		public void _LNA(string name, string value) { AddQueryParam(name, value); }
		public void _MUA(string objectName) { DeleteObject(objectName); }
		public void _N4(SharedCore.StreamAdapter v) { SetDownloadStream(v); }
		public int _O7b() { return GetTimeout(); }
		public void _OBA(string v) { SetAccessKey(v); }
		public void _PJc(string srcObjectName, string destBucket, string destObjectName) { CopyObject(srcObjectName, destBucket, destObjectName); }
		public void _PRb(string objectName, string uploadId) { AbortMultipartUpload(objectName, uploadId); }
		public void _Pbc(string v) { SetLocalHost(v); }
		public string _Pmb() { return GetRegion(); }
		public bool _QB() { return GetUseVirtualHosting(); }
		public void _R8(string v) { SetLocalFile(v); }
		public void _SVb(string objectName) { GetObject(objectName); }
		public bool _TuA() { return BucketExists(); }
		public CertificateData _VwB() { return GetSSLServerCert(); }
		public void _WyA(string v) { SetObjectMarker(v); }
		public void _Wzc(string v) { SetBucket(v); }
		public void _XD(int v) { SetTimeout(v); }
		public void _Xlc(CertificateData v) { SetSSLCert(v); }
		public string _Y0B(string objectName) { return StartMultipartUpload(objectName); }
		public void _YHc(string v) { SetVersionId(v); }
		public FirewallSettings _YJ() { return GetFirewall(); }
		public string _ZAA() { return GetVersionMarker(); }
		public void _ZRA(bool v) { SetVersioningEnabled(v); }
		public void _aKB(string v) { SetSecretKey(v); }
		public void _asc(byte[] v) { SetObjectData(v); }
		public string _bQb() { return GetObjectDelimiter(); }
		public void _dZ(string v) { SetRange(v); }
		public void _eLB(string v) { SetVersionMarker(v); }
		public string _eUc() { return GetOtherHeaders(); }
		public void _edA(string name, string value) { AddMetadata(name, value); }
		public string _fHc(string objectName, int expires) { return GetLink(objectName, expires); }
		public void _fXb(string objectName, int partNumber, string uploadId) { UploadPart(objectName, partNumber, uploadId); }
		public void _ftA() { Interrupt(); }
		public void _g9(int v) { SetAccessPolicy(v); }
		public string _gQc() { return GetBucket(); }
		public void _hU(string v) { SetContentDisposition(v); }
		public void _iAb(string httpMethod, string objectName, string requestBody) { SendCustomRequest(httpMethod, objectName, requestBody); }
		public bool _iBA() { return GetIdle(); }
		public string _iDb() { return GetObjectMarker(); }
		public string _iH() { return GetContentType(); }
		public void _j3c(ProxyCredential v) { SetProxy(v); }
		public SharedCore.ObjectList _j9A() { return GetBuckets(); }
		public void _jsb() { DeleteBucket(); }
		public CertificateData _k1b() { return GetSSLAcceptServerCert(); }
		public CertificateData _kLc() { return GetSSLCert(); }
		public bool _kNB() { return GetOverwrite(); }
		public void _ksb(string v) { SetObjectPrefix(v); }
		public int _lP() { return GetFollowRedirects(); }
		public void _lbC(string objectName) { GetObjectInfo(objectName); }
		public SharedCore.ObjectList _lmB() { return GetParsedHeaders(); }
		public void _mLc(CertificateData v) { SetSSLAcceptServerCert(v); }
		public void _nGc(object v) { SetSyncRoot(v); }
		public void _nx(bool v) { SetUseVirtualHosting(v); }
		public void _qT() { ListVersions(); }
		public string _r8b() { return GetPartMarker(); }
		public SharedCore.ObjectList _rAB() { return GetMetadata(); }
		public string _sb() { return GetEncryptionPassword(); }
		public void _tVB() { ListBuckets(); }
		public void _tWc(string objectName, string uploadId) { ListParts(objectName, uploadId); }
		public string _uTb() { return GetRange(); }
		public long _uwc() { return GetStartByte(); }
		public void _w0b(string v) { SetContentType(v); }
		public void _x() { ListObjects(); }
		public void _x6(EngineException e) { ReportError(e); }
		public string _xJC() { return GetContentDisposition(); }
		public void _xLA(int v) { SetFollowRedirects(v); }
		public SharedCore.ObjectList _xO() { return GetParts(); }
		public void _xRA(string objectName, string uploadId) { CompleteMultipartUpload(objectName, uploadId); }
		public void _z8(long v) { SetStartByte(v); }
		public int _zE() { return GetAccessPolicy(); }
		public SharedCore.ObjectList _zcc() { return GetObjects(); }
	}
}
