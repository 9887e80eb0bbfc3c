#!/usr/bin/env bash
# Starts the S3 test servers: moto_server (Python moto, on the machine image; else Debian python3-moto)
# on 127.0.0.1:$WD_S3_PORT (default 4569), which takes any keys, and a second one on $WD_S3_AUTH_PORT
# (default 4570) that checks request signatures: its one IAM user's "key secret" is written to
# $WD_SERVERS_DIR/moto-auth-keys. Logs and pids in $WD_SERVERS_DIR. The components reach them through
# Config("URL=http://127.0.0.1:<port>"). moto keeps its data in memory: each start is empty.
# Running it again restarts them; "s3.sh stop" only stops them.
set -euo pipefail
: "${WD_SERVERS_DIR:=/tmp/wdservers}"
: "${WD_S3_PORT:=4569}"
: "${WD_S3_AUTH_PORT:=4570}"
mkdir -p "$WD_SERVERS_DIR"

for pidfile in "$WD_SERVERS_DIR/moto.pid" "$WD_SERVERS_DIR/moto-auth.pid"; do   # stop the instances this script started before
  [ -f "$pidfile" ] || continue
  pid="$(cat "$pidfile" 2>/dev/null || true)"
  if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  fi
  rm -f "$pidfile"
done
[ "${1:-}" = stop ] && exit 0

if command -v moto_server >/dev/null 2>&1; then
  cmd=(moto_server)
elif python3 -c "import moto.server" 2>/dev/null; then
  cmd=(python3 -m moto.server)
else
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq >/dev/null
  apt-get install -y -qq --no-install-recommends python3-moto >/dev/null
  cmd=(python3 -m moto.server)
fi
nohup "${cmd[@]}" -H 127.0.0.1 -p "$WD_S3_PORT" >"$WD_SERVERS_DIR/moto.log" 2>&1 &
echo $! > "$WD_SERVERS_DIR/moto.pid"
# the signature-checking instance: its first 3 requests (made below with boto3, which moto needs) make the user
INITIAL_NO_AUTH_ACTION_COUNT=3 nohup "${cmd[@]}" -H 127.0.0.1 -p "$WD_S3_AUTH_PORT" >"$WD_SERVERS_DIR/moto-auth.log" 2>&1 &
echo $! > "$WD_SERVERS_DIR/moto-auth.pid"
for port in "$WD_S3_PORT" "$WD_S3_AUTH_PORT"; do
  for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || { echo "moto_server did not start on $port; see $WD_SERVERS_DIR/moto*.log" >&2; exit 1; }
done
WD_S3_AUTH_PORT="$WD_S3_AUTH_PORT" WD_SERVERS_DIR="$WD_SERVERS_DIR" python3 - <<'PY'
import boto3, json, os
iam = boto3.client("iam", endpoint_url="http://127.0.0.1:" + os.environ["WD_S3_AUTH_PORT"], region_name="us-east-1",
                   aws_access_key_id="setup", aws_secret_access_key="setup")
iam.create_user(UserName="wdtest")
key = iam.create_access_key(UserName="wdtest")["AccessKey"]
iam.put_user_policy(UserName="wdtest", PolicyName="all", PolicyDocument=json.dumps(
    {"Version": "2012-10-17", "Statement": [{"Effect": "Allow", "Action": "*", "Resource": "*"}]}))
with open(os.path.join(os.environ["WD_SERVERS_DIR"], "moto-auth-keys"), "w") as f:
    f.write(key["AccessKeyId"] + " " + key["SecretAccessKey"])
PY
echo "moto_server on 127.0.0.1:$WD_S3_PORT, signature-checking on 127.0.0.1:$WD_S3_AUTH_PORT"
