#!/bin/sh
# Builds everything, then runs the tests under Xvfb with the shortcut stand-in on LD_LIBRARY_PATH.
set -e
cd "$(dirname "$0")"
./yap.sh
export LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
xvfb-run -a -s "-screen 0 1280x800x24 -noreset" mono \
    "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll -noshadow -maxthreads 4 "$@"
