#!/usr/bin/env bash
# Builds the device stand-ins, the program and the tests, then runs the tests under Mono
# (extra arguments go to the xunit console runner) and prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs/boardsim
dotnet build tests/PeldeLor.Tests/PeldeLor.Tests.csproj -nologo -v q -clp:ErrorsOnly
export LD_LIBRARY_PATH="$PWD/stubs/boardsim/out" MONO_IOMAP=all
out=tests/PeldeLor.Tests/bin/Debug/net48
rm -f "$out/results.xml"
# Mono may fail while finalizing at exit, after the results are written, so they are read from the XML.
xvfb-run -a mono "$out/runner/xunit.console.exe" "$out/PeldeLor.Tests.dll" -noshadow -noappdomain -parallel none -xml "$out/results.xml" "$@" || true
[ -f "$out/results.xml" ] || { echo "0 passed, 1 failed (no test results)"; exit 1; }
read -r total failed skipped errors < <(grep -o '<assembly [^>]*>' "$out/results.xml" | sed -E 's/.* total="([0-9]+)".* failed="([0-9]+)".* skipped="([0-9]+)".* errors="([0-9]+)".*/\1 \2 \3 \4/' | head -1)
echo "$(( total - failed - skipped )) passed, $(( failed + errors )) failed"
[ "$(( failed + errors ))" -eq 0 ] && [ "$total" -gt 0 ]
