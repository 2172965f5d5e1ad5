#!/usr/bin/env bash
# Starts what stands in here for the shop's servers and the devices: mosquitto (the MQTT broker), CUPS with the PDF
# printer and the raw drawer queue (printers.sh), the socat pty pairs of the serial devices (serial.sh) and the backend
# replacement (backend/backend.py), and the Windows registry's key of the network card in Mono's registry folder.
# `services.sh stop` stops what it started. State and logs go to $LANRILIN_RUN.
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
# Windows keeps a Connection key with a PnpInstanceID ("PCI\...") for each network card, which GetMac looks for; Mono's
# registry is the folder MONO_REGISTRY_PATH (start.sh and test.sh point it at $run/registry), a lower-case folder per
# key with its values in values.xml. The card is the interface of the default route; Mono names it by its Id.
dev=$(awk '$2 == "00000000" {print $1; exit}' /proc/net/route)
if [ -n "$dev" ]; then
    key="$run/registry/LocalMachine/system/currentcontrolset/control/network/{4d36e972-e325-11ce-bfc1-08002be10318}/${dev,,}/connection"
    mkdir -p "$key"
    printf '<values>\n<value name="PnpInstanceID"\ntype="string">PCI\\%s</value>\n</values>\n' "$dev" >"$key/values.xml"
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
