#!/usr/bin/env bash
# Installs (once) and starts the Azure Blob storage server for the tests: npm azurite (blob service only) on
# 127.0.0.1, in the background. Does nothing when it is already answering. "azurite.sh stop" stops the one it started.
# Its account is azurite's well-known development account (devstoreaccount1 and its published key). The Azure Blob
# connector reaches <account>.blob.core.windows.net over HTTPS: the cloud stand-in (stubs/cloud) serves that host
# name on this machine and hands its requests on to this server.
# Environment: AZURITE_DIR (/tmp/azurite: the install, data and log), AZURITE_PORT (10000).
set -euo pipefail
dir="${AZURITE_DIR:-/tmp/azurite}"
port="${AZURITE_PORT:-10000}"
pidfile="$dir/azurite.pid"
mkdir -p "$dir/data"

if [ "${1:-}" = "stop" ]; then
  if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then kill "$(cat "$pidfile")"; fi
  rm -f "$pidfile"
  exit 0
fi

ready() { curl -s --max-time 2 -o /dev/null "http://127.0.0.1:$port/devstoreaccount1?comp=list"; }
if ready; then
  echo "azurite already answering on 127.0.0.1:$port"
  exit 0
fi

if [ ! -x "$dir/node_modules/.bin/azurite-blob" ]; then
  (cd "$dir" && npm install --no-audit --no-fund --silent azurite@3.37.0 >"$dir/install.log" 2>&1) \
    || { cat "$dir/install.log"; exit 1; }
fi

nohup "$dir/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$port" --location "$dir/data" \
  --skipApiVersionCheck >>"$dir/azurite.log" 2>&1 &
echo $! >"$pidfile"
for _ in $(seq 1 100); do
  if ready; then
    echo "azurite ready on 127.0.0.1:$port (pid $(cat "$pidfile"), data $dir/data, log $dir/azurite.log)"
    exit 0
  fi
  kill -0 "$(cat "$pidfile")" 2>/dev/null || { cat "$dir/azurite.log"; exit 1; }
  sleep 0.2
done
echo "azurite did not answer in time; see $dir/azurite.log" >&2
exit 1
