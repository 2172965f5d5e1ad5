#!/usr/bin/env python3
# Stands in for the shop's backend servers (the pos/vip/www hosts that Configs names) on this machine.
# It serves, from a data folder of its own, only the calls lanrilin.exe and the updater make:
#   POST /POSAPI/upload/getUpdFlgByUid  {sys_uid:"..."}  -> update flags from data/updflags.json {"0": tag, "<sysUid>": tag}
#   HEAD/GET /POS/<path>                                 -> data/POS/<path> (<tag>/ver.xml, ver.xml, ver2.xml, installers)
#   POST /POSAPI/clear/data  {"vscode":"..."}            -> checks data/vscode.txt (default 123456), removes data/uploads/<sysUid>/
#                                                           of the caller (Authorization token -> sysUid from data/tokens.json)
#   POST /VIPAPI/vip/clearData  {"systemName":"..."}     -> recorded in data/vipclear.log
#   POST /POSAPI/upload/uploadFile  multipart (sysUid + files) -> data/uploads/<sysUid>/<filename>
#   HEAD/GET anything else                               -> data/files/<path> (ad and poster images, DownloadFile targets)
# Run: python3 stubs/backend/backend.py [port] [datadir]
#      (or env LANRILIN_BACKEND_PORT, default 8089; LANRILIN_BACKEND_DATA, default stubs/backend/data)
import json
import os
import re
import shutil
import sys
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("LANRILIN_BACKEND_PORT", "8089"))
DATA = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.environ.get(
    "LANRILIN_BACKEND_DATA", os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")))
LOCK = threading.Lock()


def inside(root, rel):
    """The path of rel under root, or None when it would leave root."""
    path = os.path.normpath(os.path.join(root, rel.lstrip("/")))
    return path if path == root or path.startswith(root + os.sep) else None


def field(body, name):
    """A string value from a JSON-like body; the client also sends unquoted keys ({sys_uid:"..."})."""
    m = re.search(r'["\']?%s["\']?\s*:\s*["\']([^"\']*)["\']' % re.escape(name), body)
    return m.group(1) if m else None


def user_dir(sysuid):
    """data/uploads/<sysUid>, or None when sysUid is empty or not a plain folder name."""
    uploads = os.path.join(DATA, "uploads")
    folder = inside(uploads, sysuid or "")
    return folder if sysuid and folder and os.path.dirname(folder) == uploads else None


def read_json(name, default):
    try:
        with open(os.path.join(DATA, name), encoding="utf-8") as f:
            return json.load(f)
    except FileNotFoundError:
        return default


def read_text(name, default):
    try:
        with open(os.path.join(DATA, name), encoding="utf-8") as f:
            return f.read().strip()
    except FileNotFoundError:
        return default


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body=b"", ctype="application/json; charset=utf-8", head=False):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        if not head:
            self.wfile.write(body)

    def answer_json(self, obj):
        self.answer(200, json.dumps(obj, ensure_ascii=False).encode("utf-8"))

    def caller(self):
        token = self.headers.get("Authorization")
        return read_json("tokens.json", {}).get(token) if token else None

    def do_HEAD(self):
        self.do_GET(head=True)

    def do_GET(self, head=False):
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        if path.startswith("/POS/"):
            file = inside(os.path.join(DATA, "POS"), path[len("/POS/"):])
        else:
            file = inside(os.path.join(DATA, "files"), path)
        if file is None or not os.path.isfile(file):
            return self.answer(404, b"not found", "text/plain", head)
        with open(file, "rb") as f:
            self.answer(200, f.read(), "application/octet-stream", head)

    def do_POST(self):
        path = urllib.parse.urlsplit(self.path).path
        body = self.rfile.read(int(self.headers.get("Content-Length", "0")))
        if path == "/POSAPI/upload/getUpdFlgByUid":
            sysuid = field(body.decode("utf-8", "replace"), "sys_uid")
            flags = read_json("updflags.json", {})
            rows = [{"sysUid": uid, "osVersion": flags[uid]} for uid in (sysuid, "0") if uid and uid in flags]
            self.answer_json({"code": 0, "data": rows})
        elif path == "/POSAPI/clear/data":
            if field(body.decode("utf-8", "replace"), "vscode") != read_text("vscode.txt", "123456"):
                return self.answer_json({"code": 1, "msg": "wrong vscode"})
            folder = user_dir(self.caller())
            if folder:
                shutil.rmtree(folder, ignore_errors=True)
            self.answer_json({"code": 0})
        elif path == "/VIPAPI/vip/clearData":
            name = field(body.decode("utf-8", "replace"), "systemName")
            with LOCK, open(os.path.join(DATA, "vipclear.log"), "a", encoding="utf-8") as f:
                f.write("%s\t%s\n" % (name, self.caller() or "-"))
            self.answer_json({"code": 0})
        elif path == "/POSAPI/upload/uploadFile":
            self.upload(body)
        else:
            self.answer(404, b"not found", "text/plain")

    def upload(self, body):
        # multipart/form-data split by hand: part headers are read raw, so Windows paths keep their backslashes
        boundary = re.search(r'boundary="?([^";]+)"?', self.headers.get("Content-Type", ""))
        if not boundary:
            return self.answer_json({"code": 1, "msg": "multipart/form-data expected"})
        sysuid, files = None, []
        for part in body.split(b"--" + boundary.group(1).encode("latin-1"))[1:-1]:
            head, _, data = part[2:-2].partition(b"\r\n\r\n")  # CRLF after the boundary and before the next one
            head = head.decode("utf-8", "replace")
            filename = re.search(r'filename="([^"]*)"', head)
            if filename:
                filename = re.split(r"[\\/]", filename.group(1))[-1]
                if filename not in ("", ".", ".."):
                    files.append((filename, data))
            elif re.search(r'\bname="sysUid"', head):
                sysuid = data.decode("utf-8").strip()
        folder = user_dir(sysuid)
        if not folder:
            return self.answer_json({"code": 1, "msg": "sysUid missing"})
        os.makedirs(folder, exist_ok=True)
        stored = []
        for filename, data in files:
            with open(os.path.join(folder, filename), "wb") as f:
                f.write(data)
            stored.append(filename)
        self.answer_json({"code": 0, "data": stored})


if __name__ == "__main__":
    os.makedirs(DATA, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    sys.stderr.write("backend on http://127.0.0.1:%d data %s\n" % (PORT, DATA))
    server.serve_forever()
