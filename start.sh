#!/bin/sh
# Builds the program and the user32.dll stand-in, then starts the program under Mono with the
# stand-ins from stubs/ on PATH and LD_LIBRARY_PATH: ./start.sh [--dry-run]
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/libuser32.so stubs/user32.c
dotnet build -nologo -v q ShutdownTimer.csproj
export PATH="$PWD/stubs:$PATH" LD_LIBRARY_PATH="$PWD/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exec mono bin/Debug/net48/ShutdownTimer.exe "$@"
