#!/usr/bin/env bash
# Starts the program on the device stand-ins (run build.sh first); BOARDSIM_SETTINGS may name another settings file.
cd "$(dirname "$0")"
export LD_LIBRARY_PATH="$PWD/stubs/boardsim/out" MONO_IOMAP=all
exec mono src/bin/Debug/net48/PeldeLor.exe "$@"
