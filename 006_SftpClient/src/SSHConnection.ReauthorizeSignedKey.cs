/*
 * Runs the server side of one SSH connection: key exchange, user authentication, channel opening,
 * service and TCP forwarding requests, and channel I/O. Decisions about services, channels,
 * forwarding and credentials are passed to the owning SshServer, and its verdicts come back
 * through one-element bool arrays. ProcessAsync drives the sequence. First it calls L(true) and
 * the base handshake, then AuthenticateUserAsync runs until the client succeeds or hits the
 * attempt limit. Incoming messages reach ProcessAuthMessageAsync. Before the ejn field is 4, they
 * go to DispatchKeyExchangeAsync, which steps ejn through 1, 2 and 3 as group-exchange or plain
 * Diffie-Hellman messages arrive. For public-key queries, the follow-up signed request is checked
 * by the server handler again before its signature is verified.
 */
using SftpClient;
namespace SftpClient{
#pragma warning disable 1591
/// <summary>
/// Internal class representing an SSH connection.
/// </summary>
internal class SSHConnection : KeyExchangeAlgorithm, System.ICloneable {

	/// <summary>
	/// Set only when the constructor's owner is an SshServer, otherwise it stays null. Most members
	/// call into it directly; only SendChannelStatusAsync tests it for null first.
	/// </summary>
	private SshServer server = null;

	/// <summary>
	/// Prefix of every channel id ("ConnectionId.N") and the first argument of every call into the
	/// server, so the server can tell connections apart.
	/// </summary>
	protected internal string ConnectionId = null;
	/// <summary>
	/// Number of failed authentication rounds allowed before disconnecting. With the default 3, the
	/// third failed round disconnects; zero or a negative value removes the limit.
	/// </summary>
	private int maxAuthAttempts = 3;
	/// <summary>
	/// Only read back through GetSequenceNumber2, which supplies it to KexAlgorithms.m when GSSAPI
	/// authentication starts.
	/// </summary>
	private int sequenceNumber = 0;
	private string clientVersion = "";
	/// <summary>
	/// Despite the GetLocale/SetLocale accessor names, AuthenticateUserAsync treats this as the
	/// comma-separated list of allowed authentication methods and sends it in failure replies.
	/// </summary>
	private string authMethods = "";
	/// <summary>
	/// AuthorizeAsync clears this before each credential check, so only text set through
	/// SetBannerText during that check is sent as a banner.
	/// </summary>
	private string bannerText = "";
	/// <summary>
	/// Keyboard-interactive prompts for this connection; while the list is empty, GetPrompts falls
	/// back to the server's list.
	/// </summary>
	private PromptList prompts = new PromptList();

	internal SSHConnection(object owner, System.Net.Sockets.Socket socket, string id) : base(owner, socket, id){
		if (owner is SshServer) {
			server = (SshServer) owner;
		}
		ConnectionId = id;
		Yz(false);
	}

/// <summary>
/// Returns a unique identifier for this connection.
/// </summary>
public string GetConnectionId() {
	return ConnectionId;
}
public string GetSessionId() {
	return Yz();
}
public int GetSequenceNumber2() {
	return sequenceNumber;
}
public void SetSequenceNumber(int value) {
	sequenceNumber = value;
}
public string GetLocale() {
	return authMethods;
}
public void SetLocale(string value) {
	authMethods = value;
}
public override string GetClientVersion() {
	return this.clientVersion;
}
public void SetClientVersion(string value) {
	this.clientVersion = value;
}
public string GetBannerText() {
	return bannerText;
}
public void SetBannerText(string value) {
	bannerText = value;
}
/// <summary>
/// The limit is applied only when the value is above zero, so 0 disables it.
/// </summary>
public void SetMaxAuthAttempts(int value) {
	maxAuthAttempts = value;
}
public override bool IsSecureChannel() {
	return server.YB();
}
public override void SetTimeout(int value) {
	// Zero is accepted; only negative values are rejected, with code 202.
	if (value < 0){
		throw (new SftpException(202, "Timeout must be a positive value."));
	}
	base.SetTimeout(value);
}
internal override async System.Threading.Tasks.Task ReconnectAsync(int value) {
	await base.ReconnectAsync(value);
	await Et();
}
/// <summary>
/// Performs the handshake with the remote host.
/// </summary>
protected internal override async System.Threading.Tasks.Task ProcessAsync() {
	// Any exception from these steps is caught here, including the 1300 thrown after too many
	// failed logins. It is turned into a message prefixed "SSH handshake failed:", and I(false,
	// false) follows. An SftpException from that call is swallowed too, so the method completes
	// normally even when the handshake fails.
	try
	{
		await this.L(true);
		await base.ProcessAsync();
		await this.AuthenticateUserAsync();
		((ServerSession)this).f();
	}
	catch (System.Exception ex)
	{
		string message = "SSH handshake failed: " + SftpException.V(ex);
		this.qS(message);
		try
		{
			await this.I(false, false);
		}
		catch (SftpException)
		{
		}
	}
}
public override void SetEphemeralClientKey(SshPacket value) {
	ClientEphemeralKey = value;
}
public override void SetEphemeralServerKey(SshPacket value) {
	ServerEphemeralKey = value;
}
/// <summary>
/// SetClientKey writes SharedSecret and SetServerKey writes ExchangeHash. HandleMessageAsync stores
/// the server's own ECDH public value through SetClientKey. ProcessDhKeyInitAsync stores the
/// client's ECDH value through SetServerKey. This is why the ECDH code below builds the peer key
/// from ExchangeHash and the reply sends SharedSecret.
/// </summary>
public override void SetClientKey(byte[] value) {
	SharedSecret = value;
}
public override void SetServerKey(byte[] value) {
	ExchangeHash = value;
}
/// <summary>
/// For ECDH-family algorithms, the peer key is built from EcdhKey.L and the client's value held in
/// ExchangeHash, and the result becomes ExchangeResponse. Otherwise KeyDerivation.S combines both
/// ephemeral values with ekc, eka and ekb, and any failure is rethrown as 1038 "Diffie Hellman
/// failed.".
/// </summary>
private void ComputeSharedSecretDirect(){
	if (KexAlgorithms.S(KeyExchangeAlgorithm)){
		byte[] secret = null;
		EcdhKeyPair peerKey = new EcdhKeyPair(EcdhKey.L, ExchangeHash);
		try{
			secret = CryptoUtil.Z(EcdhKey, peerKey);
		}
		catch(System.Exception ex){
			c(1038, SftpException.V(ex));
		}
		ExchangeResponse = new SshPacket(1, secret);
	}
	else{
		try {
			ExchangeResponse = new SshPacket(1, KeyDerivation.S(ServerEphemeralKey, ClientEphemeralKey, ekc, eka, ekb));
		}
		catch (System.Exception ex) {
			throw (new SftpException(1038, "Diffie Hellman failed. " + ex.Message));
		}
	}
}
/// <summary>
/// GlobalSettings.adk sends both cases through ComputeSharedSecretDirect. Without it, ECDH computes
/// the same way inline, while plain Diffie-Hellman derives the result from the client's value with
/// ekc and the group value eka.
/// </summary>
public override void ComputeKeyExchangeResponse() {
	if (GlobalSettings.adk){
		this.ComputeSharedSecretDirect();
	}
	else if (KexAlgorithms.S(KeyExchangeAlgorithm)){
		byte[] secret = null;
		EcdhKeyPair peerKey = new EcdhKeyPair(EcdhKey.L, ExchangeHash);
		try{
			secret = CryptoUtil.Z(EcdhKey, peerKey);
		}
		catch(System.Exception ex){
			c(1038, SftpException.V(ex));
		}
		ExchangeResponse = new SshPacket(1, secret);
	}
	else{
		ExchangeResponse = ServerEphemeralKey.E(ekc, eka);
	}
}
public override void SetHostKeyName(string value) {
	HostKeyName = value;
}
public override void SetServerIdentity(string value) {
	ServerIdentity = value;
}
public override string GetServerIdentity() {
	return ServerIdentity;
}
public override void SetServerHostKey(byte[] value) {
	ServerHostKey = value;
}
public override void SetClientHostKey(byte[] value) {
	ClientHostKey = value;
}
public string GetServerName() {
	return server.fe();
}
/// <summary>
/// Empty per-connection prompts give way to the server's list; ParsePromptString clears the list
/// first, so blank input also restores the server's prompts.
/// </summary>
public PromptList GetPrompts() {
	if (prompts != null && prompts.Count > 0) {
		return prompts;
	}
	else {
		return server.fK();
	}
}
public string BuildPromptString() {
	if (prompts == null && prompts.Count == 0) {
		return ("");
	}
	else {
		// Each entry is written as the prompt text followed by ",echo=true" or ",echo=false", with
		// entries separated by ';'. Backslash, comma and semicolon inside the text get a backslash
		// in front. Example: "Code;1" (no echo) and "PIN" (echo) become
		// "Code\;1,echo=false;PIN,echo=true".
		TextBuilder builder = new TextBuilder();
		for (int index = 0; index < prompts.Count; index++) {
			if (index > 0) builder.g(';');
			PromptEntry prompt = (PromptEntry) prompts[index];
			string text = prompt.d();
			for (int position = 0; position < text.Length; position++) {
				char current = text[position];
				switch (current) {
					case '\\' :
					case ',' :
					case ';' :
					builder.g('\\');
					break;
				}
				builder.g(current);
			}
			builder.p(",echo=" + (prompt.S() ? "true" : "false"));
		}
		return (builder.Gv());
	}
}
/// <summary>
/// Reads the format BuildPromptString writes, with state 0 collecting prompt text, state 1 the
/// option name before '=', and state 2 the value up to ';'. A name not matching "echo", or a value
/// matching neither "true" nor "false", stops parsing but keeps the entries already added. A
/// backslash takes the next character literally, except as the last character, where it is kept
/// itself.
/// </summary>
public void ParsePromptString(string value) {
	prompts.Clear();
	if (FileHelper.ES(value)) return;
	value = value.Trim();
	if (value.Length == 0) return;
	TextBuilder promptText = new TextBuilder();
	TextBuilder optionText = new TextBuilder();
	int state = 0;
	for (int position = 0; position < value.Length; position++) {
		char current = value[position];
		switch (state) {
			case 0 :
			if (current == '\\' && position < value.Length - 1) {
				position++;
				promptText.g(value[position]);
			}
			else if (current == ',') {
				state = 1;
			}
			else {
				promptText.g(current);
			}
			break;
			case 1:
			if (current == '=') {
				optionText.GJ();
				optionText.GD();
				if (!optionText.y("echo")) return;
				optionText.Gr();
				state = 2;
			}
			else {
				optionText.g(current);
			}
			break;
			case 2:
			if (current == ';') {
				optionText.GJ();
				optionText.GD();
				if (!optionText.y("true") && !optionText.y("false")) return;
				prompts.Add(new PromptEntry(promptText.Gv(), optionText.y("true")));
				promptText.Gr();
				optionText.Gr();
				state = 0;
			}
			else {
				optionText.g(current);
			}
			break;
		}
	}
	// The last entry needs no trailing ';': it is added here only if parsing ended while reading a
	// value that matches "true" or "false".
	if ((optionText.y("true") || optionText.y("false")) && state == 2) {
		prompts.Add(new PromptEntry(promptText.Gv(), optionText.y("true")));
	}
}
protected internal override string ChooseAlgorithm(string[] first, string[] second) {
	return Mp(second, first);
}
protected internal override async System.Threading.Tasks.Task HandleMessageAsync(PacketBuffer packet) {
	await base.HandleMessageAsync(packet);
	// For ECDH-family algorithms a fresh key pair is made per exchange. The curve is picked from
	// the algorithm name together with the hash: nistp256 uses SHA256, nistp384 SHA384, nistp521
	// SHA512, and both curve25519 names SHA256.
	if (KexAlgorithms.S(this.KeyExchangeAlgorithm))
	{
		try {
			System.Security.Cryptography.AsymmetricAlgorithm algorithm = CryptoUtil.Z("ecdh");
			if (this.KeyExchangeAlgorithm.Equals("ecdh-sha2-nistp256")){
				CryptoUtil.C(algorithm,0);
				this.HashAlgorithm2 = CryptoUtil.f("SHA256");
			}
			else if (this.KeyExchangeAlgorithm.Equals("ecdh-sha2-nistp384")){
				CryptoUtil.C(algorithm,1);
				this.HashAlgorithm2 = CryptoUtil.f("SHA384");
			}
			else if (this.KeyExchangeAlgorithm.Equals("ecdh-sha2-nistp521")){
				CryptoUtil.C(algorithm,2);
				this.HashAlgorithm2 = CryptoUtil.f("SHA512");
			}
			else if (this.KeyExchangeAlgorithm.Equals("curve25519-sha256") || this.KeyExchangeAlgorithm.Equals("curve25519-sha256@libssh.org")) {
				CryptoUtil.C(algorithm,5);
				this.HashAlgorithm2 = CryptoUtil.f("SHA256");
			}
			this.EcdhKey = (EcdhKeyPair) CryptoUtil.g(algorithm, true);
			byte[] publicKey = GlobalSettings.X;
			// Curve25519 uses the key's G value as the public value, the NIST curves use e(false);
			// either is stored through SetClientKey for the reply.
			if (this.KeyExchangeAlgorithm.Equals("curve25519-sha256") || this.KeyExchangeAlgorithm.Equals("curve25519-sha256@libssh.org")) {
				publicKey = this.EcdhKey.G;
			}
			else {
				publicKey = this.EcdhKey.e(false);
			}
			this.SetClientKey(publicKey);
			algorithm = null;
			publicKey = null;
		}
		catch (System.Exception ex) {
			// L(false) is awaited before the failure is rethrown as 1038.
			await this.L(false);
			throw( new SftpException(1038, SftpException.V(ex)));
		}
	}
	else if (!KexAlgorithms.d(this.KeyExchangeAlgorithm)) {
		this.SelectDhGroup();
	}
}
/// <summary>
/// Set up the secure connection using Diffie-Hellman Group Exchange.
/// </summary>
protected internal async System.Threading.Tasks.Task ProcessGroupExchangeRequestAsync(PacketBuffer packet, bool oldStyle) {
	// An old-style request carries only the preferred size, so 1024 and 8192 stand in for the
	// minimum and maximum. A new-style request is read in its wire order: minimum, preferred,
	// maximum.
	this.ekk = oldStyle;
	int index;
	this.eki = oldStyle ? 1024 : packet.ob();
	this.ekh = packet.ob();
	this.ekj = oldStyle ? 8192 : packet.ob();
	int groupIndex = -1;
	this.qS("Received Diffie-Hellman group exchange request (" + this.eki.ToString() + "<" + this.ekh.ToString() + "<" + this.ekj.ToString() + ").");
	// The first entry of KexAlgorithms.X at or above the preferred size wins; the minimum and
	// maximum are not consulted. Example: were X {1024, 2048, 4096}, a preferred 3000 picks index
	// 2. With no match, below 1024 falls to index 0 and anything else to the last entry.
	for (index = 0; index < KexAlgorithms.X.Length; index++) {
		if (this.ekh <= KexAlgorithms.X[index]) {
			groupIndex = index;
			break;
		}
	}
	if (groupIndex < 0) {
		if (this.ekh < 1024) {
			groupIndex = 0;
		}
		else {
			groupIndex = KexAlgorithms.X.Length - 1;
		}
	}
	// The prime is parsed from a hex string and the generator is 2. The group message (31) sends
	// both in that order.
	this.eka = new SshPacket(KexAlgorithms.ewv[groupIndex], 16);
	this.ekb = new SshPacket("2", 10);
	int bits = this.eka.J();
	this.ConfigureDhGroup(this.eka.J());
	this.qS("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + bits.ToString() + " bits.");
	packet = fW(31);
	packet.Rv(this.eka.D());
	packet.Rv(this.ekb.D());
	await this.K(packet, true);
}
/// <summary>
/// SHA-256 is used when the algorithm equals KexAlgorithms.H, otherwise SHA-1. The private exponent
/// is built from bits / 8, for example 256 for a 2048-bit prime. Only a CryptographicException is
/// rewrapped, as 1006.
/// </summary>
protected internal void ConfigureDhGroup(int bits) {
	try {
		if (KeyExchangeAlgorithm.Equals(KexAlgorithms.H)) {
			HashAlgorithm2 = CryptoUtil.f("SHA256");
		}
		else {
			HashAlgorithm2 = CryptoUtil.f("SHA1");
		}
		SetPrivateExponent(new SshPacket(1, CryptoUtil.PW(bits / 8)));
	}
	catch (System.Security.Cryptography.CryptographicException ex) {
		string message = "Cannot set diffie-hellman group: " + SftpException.V(ex);
		throw new SftpException(1006, message);
	}
}
/// <summary>
/// Set up the secure connection using Diffie-Hellman.
/// </summary>
protected internal async System.Threading.Tasks.Task ProcessDhKeyInitAsync(PacketBuffer packet) {
	// The client's value is stored before ComputeExchangeHashCore runs, because the hash covers
	// it. ECDH keeps it in ExchangeHash; plain DH keeps it in ServerEphemeralKey.
	byte[] hostKey = this.fu(this.eji);
	// 31 is the plain Diffie-Hellman reply number in SSH; group exchange replies with 33.
	byte messageType = 31;
	this.SetHostKeyBlob(hostKey);
	if (KexAlgorithms.S(this.KeyExchangeAlgorithm)) {
		this.SetServerKey(packet.oK());
	}
	else {
		this.SetEphemeralServerKey(new SshPacket(1, packet.oK()));
	}
	this.ComputeExchangeHashCore();
	try {
		if (KexAlgorithms.d(this.KeyExchangeAlgorithm)) {
			messageType = 33;
		}
		PacketBuffer reply = fW(messageType);
		reply.Rv(hostKey);
		if (KexAlgorithms.S(this.KeyExchangeAlgorithm)) {
			reply.Rv(this.SharedSecret);
		}
		else {
			reply.Rv(this.GetPublicValueF().D());
		}
		this.u(reply, this.GetExchangeHash(), this.eji);
		this.qS("Sending Diffie-Hellman key exchange reply.");
		await this.K(reply, true);
		this.qS("Diffie-Hellman key exchange complete.");
		// Keys are derived only after the reply is sent. Any exception up to here, including one
		// from SendServerKeysAsync, is rethrown as 1000.
		this.DeriveKeys();
		if (!this.ejo) {
			await this.SendServerKeysAsync();
		}
		reply = null;
	}
	catch (System.Exception ex) {
		string message = "Diffie-Hellman key exchange failed: " + SftpException.V(ex);
		throw (new SftpException(1000, message));
	}
}
protected internal override void ApplyReceivedKeys() {
	// Only the inbound side switches here, when the client's new-keys message arrives; the
	// outbound side switches in SendServerKeysAsync.
	qS ( "Received new key packet from client. Setting client keys." );
	ConfigureInbound (ekw, eky, ekx, ekz, ela, eld);
}
/// <summary>
/// Sends a new keys packet.
/// </summary>
protected internal override async System.Threading.Tasks.Task SendServerKeysAsync() {
	qS("Sending new key packet to client. Setting server keys.");
	// The new-keys message (21) is sent before ConfigureOutbound, so it still uses the previous
	// outbound settings.
	await K(fW(21), true);
	ConfigureOutbound(ele, elg, elf, elh, eli, elm);
	// When QQ and QL are both set, an extension-info message (7) follows, carrying one extension,
	// "server-sig-algs", with the value from y().
	if (QQ && QL) {
		if (Y() >= 2) MA(2, "Sending enabled public key signature algorithms.");
		PacketBuffer packet = fW(7);
		packet.RT(1);
		packet.RC("server-sig-algs");
		packet.RC(y());
		await K(packet, true);
	}
}
/// <summary>
/// Create a new output channel.
/// </summary>
public override FileEntry OpenChannel(string channelType) {
	// Searches from ejk for a free number, wrapping modulo Eo(). Example: with Eo() = 4, ejk = 2
	// and channels 2 and 3 taken, the search lands on 0. Coming back to ejk means every number is
	// taken, and 1020 is thrown.
	int channelNumber = ejk;
	while(ChannelDictionary.d(ejj, channelNumber.ToString() ?? "") != null)
	{
		channelNumber = (channelNumber + 1) % Eo();
		if (channelNumber == ejk){
			throw(new SftpException(1020, "No channels available."));
		}
	}
	ejk = channelNumber;
	string key = ejk.ToString() ?? "";
	string channelId = ConnectionId + "." + key;
	qS("Attempting to open \"" + channelType + "\" channel [" + channelId + "].");
	FileEntry channel = v(this, channelType, channelId);
	channel.C(ejk, EW(), EG());
	ChannelDictionary.p(ejj, key, channel);
	return channel;
}
/// <summary>
/// Responds to client request to open a channel.
/// </summary>
protected internal override async System.Threading.Tasks.Task HandleChannelOpenAsync(PacketBuffer packet)
{
	// Same search as OpenChannel, but a full table sets noChannels instead of throwing, so the
	// client gets a refusal. ejk is updated either way.
	int channelNumber = ejk;
	bool noChannels = false;
	while (ChannelDictionary.d(this.ejj, channelNumber.ToString() ?? "") != null){
		channelNumber = (channelNumber + 1) % this.Eo();
		if (channelNumber == this.ejk){
			noChannels = true;
			break;
		}
	}
	this.ejk = channelNumber;
	string key = channelNumber.ToString() ?? "";
	string channelId = this.ConnectionId + "." + key;
	string channelType = packet.od();
	int senderChannel = packet.ob();
	long windowSize = packet.ob();
	int maxPacketSize = packet.ob();
	byte[] extraData = packet.i(packet.C(), packet.h() - packet.C());
	bool[] accept = new bool[1];
	if (!noChannels)
	{
		this.SendChannelDataBytes(channelId, channelType, extraData, accept);
	}
	// Refusal (92) gives reason 4 when no number was free, otherwise 2 when the server handler did
	// not accept.
	if (!accept[0])
	{
		packet = fW(92);
		packet.RT(senderChannel);
		if (noChannels){
			packet.RT(4);
			packet.RC("No channels available.");
		}
		else {
			packet.RT(2);
			packet.RC("Connection denied by software.");
		}
		packet.RC("");
	}
	else {
		FileEntry channel = this.v(this, channelType, channelId);
		// Accepted channels get a fixed local window of 1048576 and a packet size of 16384. The
		// confirmation (91) carries four values, and NotifyChannelClosedAsync runs for the new
		// channel before it is sent.
		channel.C(this.ejk, 1048576, 16384);
		channel.h(senderChannel, windowSize, maxPacketSize);
		ChannelDictionary.p(this.ejj, key, channel);
		packet = fW(91);
		packet.RT(channel.Z());
		packet.RT(channel.d());
		packet.RT(channel.n());
		packet.RT(channel.y());
		await this.NotifyChannelClosedAsync(channel);
	}
	await this.fS(packet);
}
/// <summary>
/// Handle a new service request.
/// </summary>
private async System.Threading.Tasks.Task HandleServiceRequestAsync(PacketBuffer packet)
{
	string serviceName = packet.od();
	bool[] accept = new bool[1];
	// An accepted service is echoed back in message 6; a refused one ends the connection through R
	// with code 7.
	server.N(ConnectionId, serviceName, accept);
	if (accept[0])
	{
		PacketBuffer reply = fW(6);
		reply.RC(serviceName);
		await this.fS(reply);
	}
	else
	{
		await this.R(7, "Service \"" + serviceName + "\" is not available.");
	}
}
private async System.Threading.Tasks.Task AuthenticateUserAsync()
{
	// Counts failed rounds, not messages. A round that starts with a refused "none" probe reads a
	// second request inside the same round.
	int attempts = 0;
	while (true)
	{
		PacketBuffer request = await this.ParseMessageAsync(50);
		string userName = null;
		if (server.e()) {
			userName = request.RP("UTF-8");
		} else {
			userName = request.od();
		}
		string serviceName = request.od();
		string method = request.od().ToLower(System.Globalization.CultureInfo.InvariantCulture);
		// The method list is passed by array to each credential check. Whatever methods[0] holds
		// afterwards is split for the allowed check and sent in failure replies.
		string[] methods = new string[]{
			this.GetLocale()
		};
		// One-element arrays act as out-parameters for ForwardAuthRequest and are fresh in each
		// round, so a failure never carries over.
		bool[] success = new bool[1];
		bool[] partial = new bool[1];

		// "none" is checked with an empty credential. On refusal, a failure is sent at once and
		// the next request is handled in the same round without counting an extra attempt.
		if (FileHelper.Vk(method, "none")) {
			await this.AuthorizeAsync(userName, serviceName, method, "", success, partial, methods, "");
			if (!success[0]) {
				await this.SendAuthFailureAsync(methods, false);
				request = await this.ParseMessageAsync(50);
				if (server.e()) {
					userName = request.RP("UTF-8");
				} else {
					userName = request.od();
				}
				serviceName = request.od();
				method = request.od();
			}
		}
		if (!FileHelper.Vk(method, "none")) {
			string[] allowedMethods = FileHelper.VV(methods[0], ",");
			bool requestFlag = false;
			// A method missing from the allowed list is only logged; success stays false, so the
			// round fails.
			if (!FileHelper.Vy(allowedMethods, method)) {
				this.qS("Client requested an authentication method that is not allowed: " + method);
			}
			else if (FileHelper.Vk(method, "password")) {
				requestFlag = request.l();
				string password = null;
				if (server.e()) {
					password = request.RP("UTF-8");
				} else {
					password = request.od();
				}
				await this.AuthorizeAsync(userName, serviceName, method, password, success, partial, methods, "");
			}
			else if (FileHelper.Vk(method, "publickey")) {
				// An empty EC() list allows every signature algorithm. A disabled algorithm skips
				// the credential check, so success stays false.
				bool algorithmEnabled = true;
				requestFlag = request.l();
				string algorithm = request.od();
				string[] enabledAlgorithms = this.EC();
				if (enabledAlgorithms.Length != 0) {
					if (!FileHelper.Vy(enabledAlgorithms, algorithm)) {
						this.qS("Cannot perform public key authentication: Client used a public key signature algorithm that is not enabled (client: " + algorithm + " server: " + FileHelper.Vo(",", enabledAlgorithms) + ")");
						algorithmEnabled = false;
					}
				}
				byte[] keyBlob = request.oK();
				string encodedKey = null;
				// The server handler receives the key as text built from the blob, labelled
				// "CERTIFICATE" for certificate algorithms (qb) and "SSH2 PUBLIC KEY" otherwise.
				if (qb(algorithm)) {
					encodedKey = FileHelper.Em(FileHelper.w(keyBlob, "CERTIFICATE", 4));
				} else {
					encodedKey = FileHelper.Em(FileHelper.w(keyBlob, "SSH2 PUBLIC KEY", 4));
				}
				if (algorithmEnabled) {
					await this.AuthorizeAsync(userName, serviceName, method, encodedKey, success, partial, methods, algorithm);
				}
				if (success[0]) {
					// A request without a signature is only a query. If accepted, message 60
					// echoes algorithm and blob, and the client's next request is read. That
					// request is checked by the handler again with success reset first, and only
					// when its method is publickey and its algorithm is enabled.
					if (!requestFlag) {
						PacketBuffer keyOk = fW(60);
						keyOk.RC(algorithm);
						keyOk.Rv(keyBlob);
						request = await this.WrapMessageAsync(keyOk, (byte)50);
						if (server.e()) {
							userName = request.RP("UTF-8");
						} else {
							userName = request.od();
						}
						serviceName = request.od();
						method = request.od().ToLower(System.Globalization.CultureInfo.InvariantCulture);
						requestFlag = request.l();
						algorithm = request.od();
						keyBlob = request.oK();
						if (qb(algorithm)) {
							encodedKey = FileHelper.Em(FileHelper.w(keyBlob, "CERTIFICATE", 4));
						} else {
							encodedKey = FileHelper.Em(FileHelper.w(keyBlob, "SSH2 PUBLIC KEY", 4));
						}
						success[0] = false;
						if (FileHelper.Vk(method, "publickey") && (enabledAlgorithms.Length == 0 || FileHelper.Vy(enabledAlgorithms, algorithm))) {
							await this.AuthorizeAsync(userName, serviceName, method, encodedKey, success, partial, methods, algorithm);
						}
					}
					// The signature is verified only for a signed request that the handler
					// accepted. Every other case ends the round as a failure.
					if (requestFlag && success[0]) {
						PublicKeyInfo publicKey = null;
						if (qb(algorithm)) {
							publicKey = new PublicKeyInfo(keyBlob);
						} else {
							publicKey = new PublicKeyInfo(10, keyBlob, "", "*");
						}
						// The signed data is the session identifier followed by the request bytes
						// selected by i(0, C()), taken before the signature field is read.
						PacketBuffer signedData = new PacketBuffer();
						signedData.Rv(this.GetSessionIdentifier());
						signedData.j(request.i(0, request.C()));
						byte[] data = signedData.K();
						byte[] signature = request.oK();
						success[0] = this.n(publicKey, algorithm, signature, data);
					} else {
						success[0] = false;
					}
				}
			}
			else if (FileHelper.Vk(method, "keyboard-interactive")) {
				// Each pass sends message 60 with an empty name, the server name as instruction,
				// and the prompts not yet sent. Each answer is checked as
				// "keyboard-interactive-N", with N counted from 1 across passes, and the first
				// refusal stops. Example: two prompts answered and accepted give checks -1 and -2,
				// then a final "keyboard-interactive" check with an empty credential.
				int promptIndex = 0;
				int responseIndex = 0;
				do {
					PacketBuffer infoRequest = fW(60);
					infoRequest.C("", "UTF-8");
					infoRequest.C(this.GetServerName(), "UTF-8");
					infoRequest.RC("");
					PromptList promptList = this.GetPrompts();
					infoRequest.RT(promptList.Count - promptIndex);
					for (; promptIndex < promptList.Count; promptIndex++) {
						PromptEntry prompt = (PromptEntry) promptList[promptIndex];
						infoRequest.C(prompt.d(), "UTF-8");
						infoRequest.e(prompt.S());
					}
					request = await this.WrapMessageAsync(infoRequest, (byte)61);
					int responseCount = request.ob();
					for (int index = 0; index < responseCount; index++) {
						string response = request.RP("UTF-8");
						await this.AuthorizeAsync(userName, serviceName, "keyboard-interactive-" + (responseIndex + 1).ToString(), response, success, partial, methods, "");
						if (!success[0]) break;
						responseIndex++;
					}
					if (!success[0]) break;
					// GetPrompts is read again, so prompts added by the handler during the checks
					// trigger another pass instead of the final check.
					if (promptIndex >= this.GetPrompts().Count) {
						await this.AuthorizeAsync(userName, serviceName, "keyboard-interactive", "", success, partial, methods, "");
					}
				} while (promptIndex < this.GetPrompts().Count);
			}
			else if (GlobalSettings.adj && FileHelper.Vk(method, "gssapi-with-mic")) {
				await this.AuthenticateGssapiAsync(userName, serviceName, request, success, partial, methods);
			}
		}

		this.emo = success[0];
		if (success[0]) {
			await this.fS(fW(52));
			if (this.eld.Equals("zlib@openssh.com")) {
				await this.rq();
			}
			return;
		}
		// Example with the default limit of 3: the third failed round sends code 11, then throws
		// 1300.
		await this.SendAuthFailureAsync(methods, partial[0]);
		if (maxAuthAttempts > 0 && ++attempts >= maxAuthAttempts) {
			await this.R(11, "The maximum number of authentication attempts has been reached.");
			throw (new SftpException(1300, "Could not authenticate client."));
		}
	}
}
private async System.Threading.Tasks.Task AuthenticateGssapiAsync(string userName, string serviceName, PacketBuffer request, bool[] success, bool[] partial, string[] methods)
{
	// Message 60 carries the encoded mechanism OID, picked by context.x(). Tokens then go back and
	// forth: each client token (61) is fed to the context, and any non-empty server token becomes
	// the next message. The last one is sent directly once the context is complete.
	string mechanism = KexAlgorithms.m(request, this.GetSequenceNumber2());
	GssapiContext context = new GssapiContext();
	context.g(mechanism);
	this.qS("Starting GSSAPI authentication for user " + userName + " using " + mechanism + ".");
	PacketBuffer response = fW(60);
	string oid = context.x() ? "1.2.840.113554.1.2.2" : "1.3.6.1.4.1.311.2.2.10";
	AsnObjectId objectId = new AsnObjectId();
	objectId.VV(oid);
	response.Rv(objectId.Eo());
	string targetName = context.x() ? this.GetClientVersion() : "";
	bool continueNeeded = true;
	while (continueNeeded){
		request = await this.WrapMessageAsync(response, (byte)61);
		byte[] clientToken = request.oK();
		byte[] serverToken = null;
		this.qS("Calling AcceptSecurityContext. Client token has " + clientToken.Length.ToString() + " bytes.");
		continueNeeded = context.T(targetName, false, true, clientToken, out serverToken);
		if (serverToken != null && serverToken.Length != 0)
		{
			response = fW(61);
			response.Rv(serverToken);
			if (!continueNeeded)
			{
				await this.fS(response);
			}
		}
	}
	// The MIC (66) must cover the session identifier, 50, the user name in UTF-8, the service name
	// in ASCII, and "gssapi-with-mic".
	request = await this.ParseMessageAsync(66);
	PacketBuffer micData = new PacketBuffer();
	micData.Rv(this.GetSessionIdentifier());
	micData.Z((byte)50);
	micData.C(userName, "UTF-8");
	micData.C(serviceName, "US-ASCII");
	micData.RC("gssapi-with-mic");
	this.qS("Processing GSSAPI MIC packet.");
	context.p(micData.K(), request.oK());
	// The user name from the context replaces the one the client sent before the handler is
	// called.
	userName = context.y();
	this.qS("GSSAPI authentication for user " + userName + " was successful.");
	System.IntPtr token = context.b();
	try {
		// The handle reaches the handler as uppercase hex without prefix, for example 0x1A2B as
		// "1A2B". It is released in the finally block even if the handler throws.
		string tokenText = token.ToInt64().ToString("X");
		this.ForwardAuthRequest(userName, serviceName, "gssapi-with-mic", tokenText, success, partial, methods, "");
	}
	finally {
		context.d(token);
	}
}
protected internal override bool IsReady() {
	// Not ready while emn is set, whatever the base class reports.
	return base.IsReady() && !emn;
}
private async System.Threading.Tasks.Task SendAuthFailureAsync(string[] methods, bool partialSuccess)
{
	PacketBuffer packet = fW(51);
	// Failure (51) lists methods[0] and the partial-success flag.
	packet.RC(methods[0]);
	packet.e(partialSuccess);
	await this.fS(packet);
}
private async System.Threading.Tasks.Task AuthorizeAsync(string userName, string serviceName, string method, string credential, bool[] success, bool[] partial, string[] methods, string algorithm)
{
	// Banner text set by the handler during this check is sent as message 53 with "us-en" and a
	// trailing newline added if missing. Example: "Welcome" goes out as "Welcome\n".
	this.bannerText = "";
	this.ForwardAuthRequest(userName, serviceName, method, credential, success, partial, methods, algorithm);
	if (this.bannerText.Length > 0){
		if (!this.bannerText.EndsWith("\n", System.StringComparison.Ordinal)) this.bannerText = this.bannerText + "\n";
		PacketBuffer banner = fW(53);
		banner.Rv(FileHelper.Eo(this.bannerText));
		banner.RC("us-en");
		this.bannerText = "";
		await this.fS(banner);
		banner = null;
	}
}
/// <summary>
/// Responds to a channel request.
/// </summary>
protected internal override async System.Threading.Tasks.Task ProcessChannelRequestAsync(FileEntry channel, int requestType)
{
	await base.ProcessChannelRequestAsync(channel, requestType);
	byte[] data = channel.a();
	await this.e(channel, data);
}
protected internal override async System.Threading.Tasks.Task<bool> ProcessAuthMessageAsync(PacketBuffer packet)
{
	// Once ejn is 4, service requests (5) and global requests (80) are handled here; every other
	// state goes to key-exchange dispatch. true means the packet was consumed.
	if (this.ejn == 4)
	{
		int messageType = qj(packet);
		switch (messageType)
		{
			case 5:
			await this.HandleServiceRequestAsync(packet);
			break;
			case 80:
			await this.HandleForwardRequestAsync(packet);
			break;
			default:
			return await base.ProcessAuthMessageAsync(packet);
		}
	}
	else
	{
		return await this.DispatchKeyExchangeAsync(packet);
	}
	return true;
}
private async System.Threading.Tasks.Task<bool> DispatchKeyExchangeAsync(PacketBuffer packet){
	// In state 1 with ejp set, one packet of a type other than 2 is dropped, and ejp is cleared so
	// this happens only once.
	if (ejn == 1 && ejp && qj(packet) != 2) {
		ejp = false;
		qS("Drop the first key exchanging packet.");
		return true;
	}
	// Under group exchange, 34 or 30 is accepted only in state 1 and moves to 2, and 32 only in
	// state 2 and moves to 3. Out of order, each throws 13003. Elsewhere 30 is the plain init,
	// allowed only in state 1.
	if (KexAlgorithms.d(this.KeyExchangeAlgorithm))
	{
		int messageType = qj(packet);
		switch (messageType){
			case 34:
			if (this.ejn != 1){
				string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST from client.";
				throw(new SftpException(13003, message));
			}
			await this.ProcessGroupExchangeRequestAsync(packet, false);
			this.ejn = 2;
			break;
			case 30:
			if (this.ejn != 1)
			{
				string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST_OLD from client.";
				throw(new SftpException(13003, message));
			}
			await this.ProcessGroupExchangeRequestAsync(packet, true);
			this.ejn = 2;
			break;
			case 32:
			if (this.ejn != 2)
			{
				string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_INIT from client.";
				throw(new SftpException(13003, message));
			}
			await this.ProcessDhKeyInitAsync(packet);
			this.ejn = 3;
			break;
			default:
			return await base.ProcessAuthMessageAsync(packet);
		}
	}
	else
	{
		int messageType = qj(packet);
		if (messageType == 30)
		{
			if (this.ejn != 1){
				string message = "Received unexpected message SSH_MSG_KEXDH_INIT from client.";
				throw (new SftpException(13003, message));
			}
			qS ( "Received Diffie-Hellman key exchange initialization request from client." );
			await this.ProcessDhKeyInitAsync(packet);
			this.ejn = 3;
		}
		else{
			return await base.ProcessAuthMessageAsync(packet);
		}
	}
	return true;
}
protected internal async System.Threading.Tasks.Task HandleForwardRequestAsync(PacketBuffer packet)
{
	string requestName = packet.od();
	bool wantReply = packet.l();
	if (requestName.Equals("tcpip-forward"))
	{
		string address = packet.od();
		// The port is passed by array, and the success reply (81) carries whatever ports[0] holds
		// afterwards, so the handler can report a different port from the one requested.
		int[] ports = new int[] {packet.ob()};
		bool[] accept = new bool[1];
		this.SendForwardRequest(address, 1, ports, accept);
		if (accept[0])
		{
			if (wantReply)
			{
				PacketBuffer reply = fW(81);
				reply.RT(ports[0]);
				await this.fS(reply);
			}
			return;
		}
	}
	else if (requestName.Equals("cancel-tcpip-forward"))
	{
		string address = packet.od();
		int port = packet.ob();
		// Cancelling never reports failure; unknown request names and refused forwards get 82 when
		// a reply is wanted.
		this.SendCancelForward(address, port);
		if (wantReply){
			await this.fS(fW(81));
		}
		return;
	}
	if (wantReply){
		await this.fS(fW(82));
	}
}
protected internal override async System.Threading.Tasks.Task WriteChannelDataAsync(FileEntry channel, byte[] buffer, int offset, int length)
{
	// written counts bytes already handed to x. Example: length 100 with a first chunk of 40
	// leaves 60, starting at offset + 40. That remainder goes to channel.K once Jc() is 0 or V()
	// is true.
	int written = 0;
	int chunk = 0;
	while (written < length)
	{
		if (channel.Jc() == 0L || channel.V())
		{
			channel.K(buffer, offset + written, length - written);
			return;
		}
		chunk = channel.f(length - written, this.EG());
		await this.x(channel, buffer, offset + written, chunk);
		written += chunk;
	}
}
public override async System.Threading.Tasks.Task SendChannelMessageAsync(int code, string message)
{
	await this.server.X(this.ConnectionId, code, message);
}
public override async System.Threading.Tasks.Task SendChannelStatusAsync(int code, string message)
{
	// emo, set by AuthenticateUserAsync on success, is cleared before the status is forwarded.
	this.emo = false;
	if (this.server != null)
	{
		await this.server.F(this.ConnectionId, code, message);
	}
}
/// <summary>
/// Every credential check funnels through here: none, password, publickey, each
/// keyboard-interactive step and GSSAPI. Being virtual, it can be replaced to decide authentication
/// without the server.
/// </summary>
protected internal virtual void ForwardAuthRequest(string userName, string serviceName, string method, string credential, bool[] success, bool[] partial, string[] methods, string algorithm) {
	server.Y(ConnectionId, userName, serviceName, method, credential, success, partial, methods, algorithm);
}
#pragma warning disable 1998
protected internal override async System.Threading.Tasks.Task NotifyChannelClosedAsync(FileEntry channel)
{
	server.s(ConnectionId, channel);
}
#pragma warning restore 1998
protected internal override async System.Threading.Tasks.Task CloseChannelAsync(FileEntry channel)
{
	await server.M(ConnectionId, channel);
}
#pragma warning disable 1998
protected internal override async System.Threading.Tasks.Task ProcessChannelPayloadAsync(FileEntry channel, PacketBuffer packet)
{
	server.G(ConnectionId, channel.m(), packet.oK());
}
#pragma warning restore 1998
protected internal override void SendChannelDataRequest(FileEntry channel, string requestType, PacketBuffer packet, bool[] accept) {
	server.o(ConnectionId, channel.m(), requestType, packet.K(), accept);
}
protected internal override void SendChannelDataMessage(FileEntry channel, string requestType, PacketBuffer packet) {
	server.G(ConnectionId, channel.m(), requestType, packet.K());
}
protected internal override void SendBannerMessage(string message) {
	server.t(ConnectionId, message);
}
public override void SendPermissionMessage(int code, string first, string second) {
	server.N(ConnectionId, code, first, second);
}
protected internal override async System.Threading.Tasks.Task SendEofAsync(FileEntry channel)
{
	await server.N(ConnectionId, channel.m());
}
protected internal override void SendChannelDataBytes(string channelId, string channelType, byte[] data, bool[] accept) {
	server.Y(ConnectionId, channelId, channelType, data, accept);
}
protected internal override void SendChannelClose(FileEntry channel) {
	// Rebuilds the id in the same "ConnectionId.N" form used when channels are created.
	server.x(ConnectionId, ConnectionId + "." + channel.d().ToString());
}
public virtual void SendForwardRequest(string address, int count, int[] ports, bool[] accept) {
	server.P(ConnectionId, count, address, ports, accept);
}
public virtual void SendCancelForward(string address, int port) {
	server.I(ConnectionId, address, port);
}
public object Clone() {
	// Always throws 702; a connection cannot be cloned.
	throw new SftpException(702, "Clone is not supported by SSHConnection.");
}
}
#pragma warning restore 1591
}
