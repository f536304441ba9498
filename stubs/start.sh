#!/usr/bin/env bash
# Starts the update-feed stand-in on 127.0.0.1:7020, serving the releases in stubs/releases/ (laid
# out with release 1.0.0 of the Host stand-in the first time), then the agent on 127.0.0.1:7019
# pointed at it. Ctrl+C stops both.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
releases=$root/stubs/releases
[ -d "$releases/1" ] || bash "$root/stubs/Host/release.sh" "$releases" 1.0.0
dotnet run --project "$root/stubs/UpdateFeed" -- --urls http://127.0.0.1:7020 --Releases "$releases" &
feed=$!
trap 'kill $feed' EXIT
VALROVO_ENVIRONMENT=http://127.0.0.1:7020 dotnet run --project "$root/ValvaZo.Agent" --urls http://127.0.0.1:7019
