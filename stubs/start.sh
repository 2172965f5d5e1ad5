#!/usr/bin/env bash
# Starts lanrilin.exe here as a user runs it: the stand-ins' services (services.sh), the setting that points the
# client at them (lanrilin.local.config beside the exe), Xvfb with two screens, and Mono with MONO_IOMAP=all and the
# pty shim of the serial devices. What it started is stopped when the program ends.
# Usage: bash stubs/start.sh [path/to/lanrilin.exe]   (default: the Debug build under src/bin)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
exe=$(readlink -f "${1:-$here/../src/bin/Debug/net48/lanrilin.exe}")
make -s -C "$here/native"
bash "$here/services.sh"
trap 'bash "$here/services.sh" stop' EXIT
cp "$here/lanrilin.local.config" "$(dirname "$exe")/"
export MONO_IOMAP=all LD_PRELOAD="$here/native/build/libptyshim.so" MONO_REGISTRY_PATH=${LANRILIN_RUN:-/tmp/lanrilin}/registry
# The card reader stand-in is plugged in while this file exists; speech goes to a WAV file when there is no sound card.
export LANRILIN_CARD_FILE=${LANRILIN_CARD_FILE:-/tmp/lanrilin/card} LANRILIN_SPEECH_WAV=${LANRILIN_SPEECH_WAV:-}
cd "$(dirname "$exe")"
xvfb-run -a -s "-screen 0 1366x768x24 -screen 1 1024x768x24 +xinerama" mono "$exe"
