#!/usr/bin/env bash
# Starts PSDrTelemetryWatch as its scheduled task would, with the stand-ins for the printer and the vendor site.
# The registry is the folder in MONO_REGISTRY_PATH, else a fresh copy of stubs/registry.
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
exe=$top/src/PSDrTelemetryWatch/bin/Debug/net48/PSDrTelemetryWatch.exe
if [ -z "${MONO_REGISTRY_PATH:-}" ]; then
    export MONO_REGISTRY_PATH=$(mktemp -d)
    cp -r "$top/stubs/registry/." "$MONO_REGISTRY_PATH"
fi
python3 -m http.server 80 --bind 127.0.0.2 --directory "$top/stubs/printer" >/dev/null 2>&1 &
printer=$!
python3 "$top/stubs/vendor_site.py" 8642 2>/dev/null &
site=$!
sleep 2
http_proxy=http://127.0.0.1:8642 no_proxy=127.0.0.2 mono "$exe"
code=$?
kill $printer $site
echo "exit code: $code"
echo "registry: $MONO_REGISTRY_PATH"
echo "telemetry sent: $(dirname "$exe")/telemetry.jsonl"
exit $code
