#!/usr/bin/env bash
# Starts the stand-ins and the program (under Xvfb when no display is set).
set -eu
cd "$(dirname "$0")"
bash stubs/start.sh
dotnet build src/SplitUploadService/SplitUploadService.csproj -nologo -v q
out=src/SplitUploadService/bin/Debug/net48
[ -f "$out/SplitUploadService.exe" ] || { echo "start: the build did not produce $out/SplitUploadService.exe" >&2; exit 1; }
cp -n stubs/updater/Updater.exe "$out/"
cd "$out"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x800x24" mono SplitUploadService.exe
fi
exec mono SplitUploadService.exe
