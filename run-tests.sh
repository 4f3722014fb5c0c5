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

dotnet build MTB.slnx -c Release -nologo -v q
dotnet test tests/MTB.Tests.csproj -c Release --no-build -nologo -v q --logger "console;verbosity=normal"
