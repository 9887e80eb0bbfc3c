# Settings of the local test servers that start.sh starts (source this file; each value can be set beforehand).
# All listen on loopback only. The same test user and password serve SFTP, FTP and WebDAV.
: "${WD_SERVERS_DIR:=/tmp/wdservers}"   # state, logs and the data folders
: "${WD_TEST_USER:=wdtest}"
: "${WD_TEST_PASSWORD:=wdtest-pass}"
: "${WD_SFTP_PORT:=2222}"
: "${WD_FTP_PORT:=2121}"
: "${WD_FTP_PASSIVE_PORTS:=30000-30009}"
: "${WD_WEBDAV_PORT:=8080}"
WD_SERVERS_HOST=127.0.0.1
WD_SFTP_ROOT="$WD_SERVERS_DIR/sftp"            # the SFTP user's home: sites use it as their root folder
WD_FTP_ROOT="$WD_SERVERS_DIR/ftp"              # shown to the FTP user as "/"
WD_WEBDAV_ROOT="$WD_SERVERS_DIR/webdav"        # served as http://127.0.0.1:$WD_WEBDAV_PORT/dav/
WD_WEBDAV_URL="http://$WD_SERVERS_HOST:$WD_WEBDAV_PORT/dav"
WD_SFTP_AUTHORIZED_KEYS="$WD_SERVERS_DIR/sshd/authorized_keys"   # public keys allowed for the test user
WD_SFTP_FINGERPRINT="$(cat "$WD_SERVERS_DIR/sftp_hostkey_fingerprint" 2>/dev/null || true)"   # written by start.sh
export WD_SFTP_FINGERPRINT WD_SERVERS_DIR WD_TEST_USER WD_TEST_PASSWORD WD_SFTP_PORT WD_FTP_PORT WD_FTP_PASSIVE_PORTS WD_WEBDAV_PORT \
  WD_SERVERS_HOST WD_SFTP_ROOT WD_FTP_ROOT WD_WEBDAV_ROOT WD_WEBDAV_URL WD_SFTP_AUTHORIZED_KEYS
