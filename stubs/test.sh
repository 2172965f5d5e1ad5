#!/usr/bin/env bash
# Builds the solution and runs the tests as a run here needs them: the stand-ins' services (services.sh), Xvfb with
# two screens, Mono's path mapping and the pty shim of the serial devices.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../tests/lanrilin.Tests/lanrilin.Tests.csproj" -v q -nologo
make -s -C "$here/native"
bash "$here/services.sh"
trap 'bash "$here/services.sh" stop' EXIT
export MONO_IOMAP=all LD_PRELOAD="$here/native/build/libptyshim.so" MONO_REGISTRY_PATH=${LANRILIN_RUN:-/tmp/lanrilin}/registry
# The card reader stand-in is plugged in while this file exists; speech goes to a WAV file (no sound card).
export LANRILIN_CARD_FILE=/tmp/lanrilin/card LANRILIN_SPEECH_WAV=/tmp/lanrilin/speech.wav
xvfb-run -a -s "-screen 0 1366x768x24 -screen 1 1024x768x24 +xinerama" \
    dotnet test "$here/../tests/lanrilin.Tests/lanrilin.Tests.csproj" --no-build "$@"
