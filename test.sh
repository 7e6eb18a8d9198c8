#!/bin/sh
# Builds the program, the user32.dll stand-in and the tests, then runs the tests under Xvfb with the
# stand-ins from stubs/ on PATH and LD_LIBRARY_PATH. Exits non-zero when a test fails.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/libuser32.so stubs/user32.c
dotnet build -nologo -v q tests/ShutdownTimer.Tests.csproj
export PATH="$PWD/stubs:$PATH" LD_LIBRARY_PATH="$PWD/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exec xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/ShutdownTimer.Tests.dll
