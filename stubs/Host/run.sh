#!/bin/sh
# Entrypoint of the Host stand-in's releases: the agent starts this file as it is.
exec dotnet "$(dirname "$0")/ValroVo.Host.dll" "$@"
