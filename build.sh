#!/usr/bin/env bash
# Builds the device stand-ins, the program and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs/boardsim
dotnet build tests/PeldeLor.Tests/PeldeLor.Tests.csproj -nologo -v q -clp:ErrorsOnly
export LD_LIBRARY_PATH="$PWD/stubs/boardsim/out" MONO_IOMAP=all
out=tests/PeldeLor.Tests/bin/Debug/net48
xvfb-run -a mono "$out/runner/xunit.console.exe" "$out/PeldeLor.Tests.dll" -noshadow -parallel none "$@"
