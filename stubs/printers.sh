#!/bin/sh
# Stands in for the shop's printers (run as root; running it again changes nothing):
# starts CUPS with a PDF printer "PDF" (printer-driver-cups-pdf: each job becomes a PDF under
# $HOME/PDF of the job's user, /root/PDF for root) and a raw queue "Drawer" on
# socket://127.0.0.1:9100, the cash drawer's printer, whose bytes a socat listener appends to
# $LANRILIN_RAW_OUT (default /tmp/lanrilin-raw.bin).
set -e
OUT="${LANRILIN_RAW_OUT:-/tmp/lanrilin-raw.bin}"

if ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; then
    cupsd
fi
i=0
until lpstat -r 2>/dev/null | grep -q "scheduler is running"; do
    i=$((i + 1))
    [ $i -lt 50 ] || { echo "cupsd did not start" >&2; exit 1; }
    sleep 0.2
done

lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpstat -p Drawer >/dev/null 2>&1 || lpadmin -p Drawer -E -v socket://127.0.0.1:9100 2>/dev/null

if ! ss -ltn | grep -q "127.0.0.1:9100 "; then
    setsid socat -u TCP-LISTEN:9100,bind=127.0.0.1,reuseaddr,fork OPEN:"$OUT",creat,append </dev/null >/dev/null 2>&1 &
    i=0
    until ss -ltn | grep -q "127.0.0.1:9100 "; do
        i=$((i + 1))
        [ $i -lt 50 ] || { echo "listener on 127.0.0.1:9100 did not start" >&2; exit 1; }
        sleep 0.1
    done
fi
