#!/usr/bin/env bash
# Starts what stands in here for the shop's servers and the devices: mosquitto (the MQTT broker), CUPS with the PDF
# printer and the raw drawer queue (printers.sh), the socat pty pairs of the serial devices (serial.sh) and the backend
# replacement (backend/backend.py). `services.sh stop` stops what it started. State and logs go to $LANRILIN_RUN.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${LANRILIN_RUN:-/tmp/lanrilin}
export LANRILIN_BACKEND_DATA=${LANRILIN_BACKEND_DATA:-$run/backend}
mkdir -p "$run" "$LANRILIN_BACKEND_DATA"
if [ "${1:-}" = stop ]; then
    cat "$run/pids" "$run"/*.pid 2>/dev/null | xargs -r kill 2>/dev/null || true
    rm -f "$run/pids" "$run"/*.pid
    exit 0
fi
wait_port() { for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }
mosquitto -c "$here/mosquitto.conf" >"$run/mosquitto.log" 2>&1 &
echo $! >>"$run/pids"
python3 "$here/backend/backend.py" 8089 "$LANRILIN_BACKEND_DATA" >"$run/backend.log" 2>&1 &
echo $! >>"$run/pids"
bash "$here/printers.sh" >"$run/printers.log" 2>&1
bash "$here/serial.sh" >"$run/serial.log" 2>&1
wait_port 1883
wait_port 8089
