#!/usr/bin/env bash
# Start command: database, build, the ecoDMS stand-in in the background, then the example with the given arguments.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/stubs/start-db.sh"
dotnet build "$root/Logik.sln" -v q -nologo
mono "$root/stubs/EcoDmsServer/bin/Debug/net48/EcoDmsServer.exe" 8180 ecodms ecodms &
server=$!
trap 'kill $server' EXIT
sleep 1
MONO_IOMAP=all mono "$root/examples/DmsBeispiel/bin/Debug/net48/DmsBeispiel.exe" "$@"
