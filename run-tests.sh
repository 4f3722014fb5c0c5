#!/usr/bin/env bash
# Installs what is missing on a fresh machine, builds every project and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

# Mono runs the net48 tests; libgdiplus serves System.Drawing.
if ! command -v mono >/dev/null || [ ! -e /usr/lib/libgdiplus.so ] && [ ! -e /usr/lib/x86_64-linux-gnu/libgdiplus.so.0 ]; then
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

dotnet build MTB.slnx -c Release -nologo -v q
dotnet test tests/MTB.Tests.csproj -c Release --no-build -nologo -v q --logger "console;verbosity=normal"
