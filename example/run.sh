#!/usr/bin/env bash
# Builds and starts the example window (under Xvfb when there is no display).
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -v q -nologo
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a mono example/bin/Debug/net48/Example.exe "$@"; fi
exec mono example/bin/Debug/net48/Example.exe "$@"
