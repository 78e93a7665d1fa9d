#!/usr/bin/env bash
# Builds the solution and runs every test, with the stand-ins that the tests need.
set -eu
cd "$(dirname "$0")"
bash stubs/start.sh
xvfb-run -a dotnet test SplitUploadService.sln --blame-hang-timeout 5m
