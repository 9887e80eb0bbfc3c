#!/usr/bin/env bash
# Starts the cloud services' stand-in server (Box, Dropbox, Microsoft Graph, Google Drive,
# Google Cloud Storage and their OAuth servers)
# in the background: builds it, makes its certificate if missing, has this machine trust the certificate's CA,
# maps the services' host names to 127.0.0.1 in /etc/hosts (only adding lines) and waits until it answers.
#   stubs/cloud/start.sh          start (does nothing if it is already answering)
#   stubs/cloud/start.sh stop     stop the server this script started
# Environment: CLOUD_STANDIN_DATA (/tmp/cloud-standin), CLOUD_STANDIN_HTTP_PORT (8089), CLOUD_STANDIN_HTTPS_PORT (443),
#   CLOUD_STANDIN_REFRESH_TOKENS (comma list of refresh tokens to accept) and the others read by Program.cs.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export CLOUD_STANDIN_DATA="${CLOUD_STANDIN_DATA:-/tmp/cloud-standin}"
export CLOUD_STANDIN_CERTS="${CLOUD_STANDIN_CERTS:-$CLOUD_STANDIN_DATA/certs}"
http_port="${CLOUD_STANDIN_HTTP_PORT:-8089}"
pidfile="$CLOUD_STANDIN_DATA/standin.pid"
logfile="$CLOUD_STANDIN_DATA/standin.log"
mkdir -p "$CLOUD_STANDIN_DATA"

if [ "${1:-}" = "stop" ]; then
  if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    kill "$(cat "$pidfile")"
    echo "cloud stand-in stopped"
  fi
  rm -f "$pidfile"
  exit 0
fi

ready() { curl -sf --max-time 2 "http://127.0.0.1:$http_port/standin/ready" >/dev/null 2>&1; }
if ready; then
  echo "cloud stand-in already answering on 127.0.0.1:$http_port"
  exit 0
fi

out="$here/bin/standin"
dotnet build "$here/CloudStandIn.csproj" -c Release -o "$out" -nologo -v q >"$CLOUD_STANDIN_DATA/build.log" 2>&1 \
  || { cat "$CLOUD_STANDIN_DATA/build.log"; exit 1; }
dll="$out/CloudStandIn.dll"

# Certificate: made once, its CA trusted by the machine (OpenSSL's store, which .NET and curl read).
dotnet "$dll" --make-cert "$CLOUD_STANDIN_CERTS" >/dev/null
if ! cmp -s "$CLOUD_STANDIN_CERTS/ca.crt" /usr/local/share/ca-certificates/cloud-standin.crt; then
  cp "$CLOUD_STANDIN_CERTS/ca.crt" /usr/local/share/ca-certificates/cloud-standin.crt
  update-ca-certificates >/dev/null 2>&1
fi

# Host names fixed in the engines -> this machine (lines are only added, never changed).
for h in $(dotnet "$dll" --hosts); do
  grep -qE "^127\.0\.0\.1[[:space:]](.*[[:space:]])?$h([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $h # cloud stand-in" >>/etc/hosts
done

nohup dotnet "$dll" "$CLOUD_STANDIN_DATA" >>"$logfile" 2>&1 &
echo $! >"$pidfile"
for _ in $(seq 1 120); do
  if ready && curl -sf --max-time 2 "https://api.box.com/standin/ready" >/dev/null 2>&1; then
    echo "cloud stand-in ready (pid $(cat "$pidfile"), data $CLOUD_STANDIN_DATA, log $logfile)"
    exit 0
  fi
  kill -0 "$(cat "$pidfile")" 2>/dev/null || { cat "$logfile"; exit 1; }
  sleep 0.5
done
echo "cloud stand-in did not answer in time; see $logfile" >&2
exit 1
