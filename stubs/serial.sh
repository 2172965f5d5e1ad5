#!/bin/sh
# Stands in for the serial devices (cash drawer, customer display, scale): one socat pty pair
# each. The program opens the first name as its port; the device's end is the same name + .dev.
#   /tmp/lanrilin/ttyS-drawer   <-> /tmp/lanrilin/ttyS-drawer.dev
#   /tmp/lanrilin/ttyS-display  <-> /tmp/lanrilin/ttyS-display.dev
#   /tmp/lanrilin/ttyS-scale    <-> /tmp/lanrilin/ttyS-scale.dev
# Idempotent: a pair whose socat still runs is left alone. Mono needs the shim
# (LD_PRELOAD=libptyshim.so from stubs/native) to open these ports.
DIR=${LANRILIN_SERIAL_DIR:-/tmp/lanrilin}
mkdir -p "$DIR"
for dev in drawer display scale; do
    port="$DIR/ttyS-$dev"
    pidfile="$port.pid"
    if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null && [ -e "$port" ] && [ -e "$port.dev" ]; then
        continue
    fi
    if [ -f "$pidfile" ]; then
        kill "$(cat "$pidfile")" 2>/dev/null
    fi
    rm -f "$port" "$port.dev"
    setsid socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$port.dev" </dev/null >/dev/null 2>&1 &
    echo $! > "$pidfile"
done
for dev in drawer display scale; do
    i=0
    while [ $i -lt 50 ] && ! { [ -e "$DIR/ttyS-$dev" ] && [ -e "$DIR/ttyS-$dev.dev" ]; }; do
        sleep 0.1
        i=$((i + 1))
    done
done
