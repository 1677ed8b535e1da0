#!/usr/bin/env bash
# Starts the app here: MariaDB with the web API's schema, the web API and mail stand-ins
# (stubs/Server) in the background, then the app on the platform stand-in (stubs/Host).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/Server/mariadb.sh
dotnet build stubs/Server -v q -nologo -clp:ErrorsOnly
dotnet build stubs/Host -v q -nologo -clp:ErrorsOnly
dotnet stubs/Server/bin/Debug/net10.0/Server.dll &
trap 'kill $!' EXIT
api="${PRIVALOR_API_URL:-http://127.0.0.1:5080}"
until (exec 3<>"/dev/tcp/127.0.0.1/${api##*:}") 2>/dev/null; do sleep 0.5; done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll
