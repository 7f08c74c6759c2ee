#!/bin/bash
# Starts RENTEVIA under X with the device stand-in: type /tmp/ttyV0 as the port.
cd "$(dirname "$0")" || exit 1
dotnet build src/RENTEVIA/RENTEVIA.csproj && dotnet build stubs/device/Device.csproj || exit 1
trap 'kill $(cat .run/device.pids) 2>/dev/null; rm -f .run/device.pids' EXIT
source stubs/device/env.sh
mono src/RENTEVIA/bin/Debug/net48/RENTEVIA.exe
