#!/usr/bin/env bash
# Builds the Windows stand-in (stubs/*.c) and runs every test under Mono with a throwaway HOME,
# where the config, the log folder and Mono's registry then live.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p stubs/bin
gcc -shared -fPIC -Wall -o stubs/bin/libkernel32.so stubs/kernel32.c
gcc -shared -fPIC -Wall -o stubs/bin/libuser32.so stubs/user32.c -Lstubs/bin -lkernel32 -Wl,-rpath,'$ORIGIN'
# NuGet's cache and the SDK's own files stay in the real home.
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}" DOTNET_CLI_HOME="${DOTNET_CLI_HOME:-$HOME}"
HOME="$(mktemp -d)"
export HOME LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet test tests/KeyGuard.Tests
