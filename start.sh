#!/usr/bin/env bash
# Starts the driver against the stand-ins, from the checkout's root: the settings from
# stubs/registry.json (install folder run/), the database made from the shipped schema when it is
# missing, the platform stand-in on 127.0.0.1:7790, then the service in the foreground.
set -euo pipefail
cd "$(dirname "$0")"
export DRIVERFACE_REGISTRY="$PWD/stubs/registry.json"
mkdir -p run/DB run/Logs
if [ ! -f run/DB/DriverFaceBrimeno.db ]; then
  python3 -c 'import sqlite3, sys; sqlite3.connect(sys.argv[1]).executescript(open(sys.argv[2]).read())' \
    run/DB/DriverFaceBrimeno.db DriverFaceService/DB/DriverFaceBrimeno.sql
fi
dotnet build DriverFace.slnx -v q -nologo > /dev/null
dotnet stubs/platform/bin/Debug/net10.0/Platform.dll 7790 stubs/platform/data.json &
plataforma=$!
trap 'kill $plataforma 2>/dev/null' EXIT
dotnet DriverFaceService/bin/Debug/net10.0/DriverFaceService.dll
