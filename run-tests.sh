#!/usr/bin/env bash
# Installs what is missing on a fresh machine, builds every project and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

# Mono runs the net48 tests; libgdiplus serves System.Drawing.
if ! command -v mono >/dev/null || [ -z "$(ls /usr/lib/libgdiplus.so* /usr/lib/*/libgdiplus.so* 2>/dev/null)" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libgdiplus >/dev/null
fi
export MONO_IOMAP=all

# Native stand-in for ash_inet2.dll (stubs/ash_inet2); Mono finds libash_inet2.so on LD_LIBRARY_PATH.
command -v gcc >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq gcc >/dev/null; }
NATIVE_DIR="$PWD/build/native"
mkdir -p "$NATIVE_DIR"
gcc -shared -fPIC -O2 -o "$NATIVE_DIR/libash_inet2.so" stubs/ash_inet2/ash_inet2.c
export LD_LIBRARY_PATH="$NATIVE_DIR${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

# Services the tests use on 127.0.0.1, stopped when this script ends: the storage emulator Azurite
# (blob 10000, queue 10001, table 10002) and the licence-server stand-in (stubs/licenseserver, the
# address of tests/app.config).
command -v npm >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq nodejs npm >/dev/null; }
AZURITE="$PWD/build/azurite/node_modules/.bin/azurite"
[ -x "$AZURITE" ] || npm install --prefix build/azurite --no-save --no-package-lock --no-audit --no-fund azurite@3.37.0 >/dev/null
SERVICE_PIDS=()
trap 'kill "${SERVICE_PIDS[@]}" 2>/dev/null || true' EXIT
"$AZURITE" --silent --inMemoryPersistence --loose --skipApiVersionCheck --blobHost 127.0.0.1 --blobPort 10000 \
    --queueHost 127.0.0.1 --queuePort 10001 --tableHost 127.0.0.1 --tablePort 10002 &
SERVICE_PIDS+=($!)
python3 stubs/licenseserver/licenseserver.py 8733 &
SERVICE_PIDS+=($!)

dotnet build MTB.slnx -c Release -nologo -v q
for port in 10000 10001 10002 8733; do
    for try in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
dotnet test tests/MTB.Tests.csproj -c Release --no-build -nologo -v q --logger "console;verbosity=normal"
