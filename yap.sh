#!/bin/sh
# Builds the installer, the stand-ins in stubs/ (libole32.so with gcc, the server and the launcher)
# and the tests.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -O2 -Wall -shared -fPIC -o stubs/bin/libole32.so stubs/ole32.c
dotnet build -nologo -v q tests/Tests.csproj
