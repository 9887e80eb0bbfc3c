#!/usr/bin/env bash
# Installs (once) and starts the local test servers on loopback: SFTP (openssh-server, its own sshd),
# FTP (python3-pyftpdlib) and WebDAV (apache2 with mod_dav, basic auth). Running it again stops the
# instances it started before and starts them afresh; the data folders are kept. Settings: env.sh.
# "start.sh stop" only stops them.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
source "$here/env.sh"
state="$WD_SERVERS_DIR"

stop_pidfile() {   # stops the process whose id the file holds (one that this script started)
  local file="$1" pid
  [ -f "$file" ] || return 0
  pid="$(cat "$file" 2>/dev/null || true)"
  if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  fi
  rm -f "$file"
}
stop_all() {
  stop_pidfile "$state/sshd/sshd.pid"
  stop_pidfile "$state/ftp.pid"
  stop_pidfile "$state/apache/httpd.pid"
}
if [ "${1:-}" = stop ]; then stop_all; exit 0; fi

# --- install (quiet, only what is missing)
need=()
[ -x /usr/sbin/sshd ] || need+=(openssh-server)
command -v ssh-keygen >/dev/null || need+=(openssh-client)
dpkg -s python3-pyftpdlib >/dev/null 2>&1 || need+=(python3-pyftpdlib)
[ -x /usr/sbin/apache2 ] || need+=(apache2)
command -v htpasswd >/dev/null || need+=(apache2-utils)
[ -e "/usr/lib/$(uname -m)-linux-gnu/faketime/libfaketime.so.1" ] || need+=(libfaketime)   # tests make a trial with the clock set back
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq >/dev/null
  apt-get install -y -qq --no-install-recommends "${need[@]}" >/dev/null
fi

stop_all
mkdir -p "$state/sshd" "$state/apache" "$WD_SFTP_ROOT" "$WD_FTP_ROOT" "$WD_WEBDAV_ROOT"
chmod 755 "$state"

# --- test user (a system account, for sshd); its home is the SFTP data folder
if ! id "$WD_TEST_USER" >/dev/null 2>&1; then
  useradd -M -d "$WD_SFTP_ROOT" -s /bin/bash "$WD_TEST_USER"
fi
usermod -d "$WD_SFTP_ROOT" "$WD_TEST_USER" >/dev/null 2>&1 || true
echo "$WD_TEST_USER:$WD_TEST_PASSWORD" | chpasswd
chown "$WD_TEST_USER:" "$WD_SFTP_ROOT"

# --- SFTP: a separate sshd with its own host key and config
[ -f "$state/sshd/host_ed25519" ] || ssh-keygen -q -t ed25519 -N '' -f "$state/sshd/host_ed25519"
touch "$WD_SFTP_AUTHORIZED_KEYS"
mkdir -p /run/sshd
cat > "$state/sshd/sshd_config" <<CONF
Port $WD_SFTP_PORT
ListenAddress 127.0.0.1
HostKey $state/sshd/host_ed25519
PidFile $state/sshd/sshd.pid
AllowUsers $WD_TEST_USER
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
AuthorizedKeysFile $WD_SFTP_AUTHORIZED_KEYS
StrictModes no
UsePAM no
PermitRootLogin no
Subsystem sftp internal-sftp
CONF
/usr/sbin/sshd -f "$state/sshd/sshd_config" -E "$state/sshd/sshd.log"

# --- FTP: pyftpdlib with one user whose root is the FTP data folder
chown "$WD_TEST_USER:" "$WD_FTP_ROOT"
nohup setsid /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$WD_FTP_PORT" -w -d "$WD_FTP_ROOT" \
  -u "$WD_TEST_USER" -P "$WD_TEST_PASSWORD" -r "$WD_FTP_PASSIVE_PORTS" >"$state/ftp.log" 2>&1 &
echo $! > "$state/ftp.pid"

# --- WebDAV: apache2 with its own config, mod_dav_fs and basic auth
chown www-data: "$WD_WEBDAV_ROOT" "$state/apache"
htpasswd -b -c "$state/apache/htpasswd" "$WD_TEST_USER" "$WD_TEST_PASSWORD" 2>/dev/null
mods=/usr/lib/apache2/modules
cat > "$state/apache/httpd.conf" <<CONF
ServerRoot $state/apache
DefaultRuntimeDir $state/apache
PidFile $state/apache/httpd.pid
Listen 127.0.0.1:$WD_WEBDAV_PORT
ServerName 127.0.0.1
User www-data
Group www-data
ErrorLog $state/apache/error.log
LogFormat "%h %u \"%r\" %>s %b" common
CustomLog $state/apache/access.log common
LoadModule mpm_event_module $mods/mod_mpm_event.so
LoadModule authz_core_module $mods/mod_authz_core.so
LoadModule authz_user_module $mods/mod_authz_user.so
LoadModule authn_core_module $mods/mod_authn_core.so
LoadModule authn_file_module $mods/mod_authn_file.so
LoadModule auth_basic_module $mods/mod_auth_basic.so
LoadModule alias_module $mods/mod_alias.so
LoadModule mime_module $mods/mod_mime.so
LoadModule dav_module $mods/mod_dav.so
LoadModule dav_fs_module $mods/mod_dav_fs.so
TypesConfig /etc/mime.types
DocumentRoot $WD_WEBDAV_ROOT
DavLockDB $state/apache/DavLock
Alias /dav $WD_WEBDAV_ROOT
<Directory $WD_WEBDAV_ROOT>
  Dav On
  AuthType Basic
  AuthName "WebDAV test"
  AuthUserFile $state/apache/htpasswd
  Require valid-user
</Directory>
CONF
/usr/sbin/apache2 -f "$state/apache/httpd.conf" -k start

# --- wait until all three accept connections
for port in "$WD_SFTP_PORT" "$WD_FTP_PORT" "$WD_WEBDAV_PORT"; do
  for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || { echo "server on port $port did not start (logs in $state)" >&2; exit 1; }
done

# the host key's SHA-256 fingerprint in base64, the form a site's accepted-fingerprint setting holds
ssh-keygen -l -E sha256 -f "$state/sshd/host_ed25519.pub" | awk '{print $2}' | sed 's/^SHA256://' > "$state/sftp_hostkey_fingerprint"
echo "SFTP    sftp://$WD_SERVERS_HOST:$WD_SFTP_PORT  root folder $WD_SFTP_ROOT  host key fingerprint $(cat "$state/sftp_hostkey_fingerprint")"
echo "FTP     ftp://$WD_SERVERS_HOST:$WD_FTP_PORT  (passive ports $WD_FTP_PASSIVE_PORTS)  data $WD_FTP_ROOT"
echo "WebDAV  $WD_WEBDAV_URL/  (basic auth)  data $WD_WEBDAV_ROOT"
echo "user $WD_TEST_USER  password $WD_TEST_PASSWORD  (settings: source $here/env.sh)"
