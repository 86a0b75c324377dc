#!/usr/bin/env bash
# Starts IxbeVik with its stand-ins: the certificate authority's web service (stubs/CaService)
# on the port of the RestURL setting, and a fresh SoftHSM2 token (stubs/token) as the USB token.
# Usage, after `dotnet build`: bash stubs/start.sh [TOKEN_PIN]
# It runs on $DISPLAY, or on its own Xvfb when there is none. The step log is src/bin/Debug/net48/Logs.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
bin=$top/src/bin/Debug/net48
port=$(sed -n 's|.*key="RestURL" value="http://127.0.0.1:\([0-9]*\)".*|\1|p' "$bin/IxbeVik.exe.config")
work=$(mktemp -d /tmp/ixbevik.XXXXXX)
bash "$top/stubs/token/make-token.sh" "$work/token" "${1:-12345678}" >/dev/null
export SOFTHSM2_CONF=$work/token/softhsm2.conf
export LD_LIBRARY_PATH=$work/token/lib:${LD_LIBRARY_PATH:-}
mono "$top/stubs/CaService/bin/Debug/net48/CaService.exe" "$port" "$work/ca" > "$work/service.log" 2>&1 &
service=$!
trap 'kill $service 2>/dev/null' EXIT
for i in $(seq 60); do grep -q listening "$work/service.log" && break; sleep 0.5; done
echo "service on port $port, files and reports in $work/ca, token in $work/token"
if [ -n "${DISPLAY:-}" ]; then
    mono "$bin/IxbeVik.exe"
else
    xvfb-run -a mono "$bin/IxbeVik.exe"
fi
