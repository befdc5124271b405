#!/usr/bin/env bash
# Builds the example and the servers stand-in, starts the stand-in seeded with example/seed.sql,
# points the host settings at it and opens the example window (under Xvfb without a display).
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -v q -nologo
dotnet build stubs/Servers/Servers.csproj -v q -nologo
export MONO_IOMAP=all
fifo=$(mktemp -u); mkfifo "$fifo"; out=$(mktemp)
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll --tds-port 0 --http-port 0 --seed example/seed.sql < "$fifo" > "$out" &
exec 3> "$fifo"
until grep -q READY "$out"; do sleep 0.2; done
export BIBLIOTEKA_SQL_SERVER="127.0.0.1,$(grep -o 'tds=[0-9]*' "$out" | cut -d= -f2)"
run() { if [ -z "${DISPLAY:-}" ]; then xvfb-run -a mono example/bin/Debug/net48/Example.exe "$@"; else mono example/bin/Debug/net48/Example.exe "$@"; fi; }
run "$@"; rc=$?
exec 3>&-; wait; rm -f "$fifo" "$out"
exit $rc
