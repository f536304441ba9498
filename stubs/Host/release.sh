#!/usr/bin/env bash
# Lays out releases of the Host stand-in (application 1) for the update-feed stand-in:
#   stubs/Host/release.sh RELEASES_DIR VERSION...
# builds the stand-in once, then writes RELEASES_DIR/1/<VERSION>.zip for each version and
# RELEASES_DIR/1/entrypoint (the file the agent starts).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
releases=$(mkdir -p "$1/1" && cd "$1" && pwd)
build=$(mktemp -d)
dotnet build "$here/ValroVo.Host.csproj" -c Release -o "$build" -nologo -v q >&2
echo run.sh > "$releases/1/entrypoint"
for version in "${@:2}"; do
  echo "$version" > "$build/version.txt"
  rm -f "$releases/1/$version.zip"
  (cd "$build" && zip -q -r "$releases/1/$version.zip" .)
done
rm -rf "$build"
