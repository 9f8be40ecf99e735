#!/bin/bash
# Builds OnlyXml and starts it under Mono, on an optional file: bash run.sh [file.xml]
# Uses the current display, or Xvfb where there is none.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$here/OnlyXml.csproj" -nologo -v q >/dev/null
export MONO_IOMAP=all
export PATH="$here/stubs/bin:$PATH"
exe="$here/bin/Debug/net48/OnlyXml.exe"
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1280x1024x24" mono --debug "$exe" "$@"; fi
exec mono --debug "$exe" "$@"
