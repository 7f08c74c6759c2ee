#!/usr/bin/env bash
# Starts CSP with its stand-ins (see README): builds, then starts the servers of stubs/csp-env.sh.
cd "$(dirname "$0")"
dotnet build CSP-RENTEVIA.sln -v q -nologo || exit 1
source stubs/csp-env.sh
echo "CSP: http://127.0.0.1:8080/App/Login (with ADActive=false: http://127.0.0.1:8082/App/Login)"
