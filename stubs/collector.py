# Plain stand-in for the data collector Windows service (not the real thing).
# Keeps in memory only: running flag, refresh count, last daily summary time.
import json, sys, time, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 5800
if len(sys.argv) < 3: sys.exit("usage: python3 stubs/collector.py PORT API_KEY")
KEY = sys.argv[2]
LOCK = threading.Lock()
STATE = {"running": False, "refreshCount": 0, "lastDailySummary": None}

def now(): return time.strftime("%Y-%m-%d %H:%M:%S")

def start():
    if STATE["running"]: return "already running"
    STATE["running"] = True; return "started"

def stop():
    if not STATE["running"]: return "already stopped"
    STATE["running"] = False; return "stopped"

def refresh():
    STATE["refreshCount"] += 1; return "refreshed"

def daily():
    STATE["lastDailySummary"] = now(); return "daily summary done"

ROUTES = {"start": start, "stop": stop, "refresh": refresh, "daily-summary": daily}

class Handler(BaseHTTPRequestHandler):
    def log_message(self, *a): pass
    def send(self, code, obj):
        b = json.dumps(obj).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(b)))
        self.end_headers(); self.wfile.write(b)
    def do_POST(self):
        n = int(self.headers.get("Content-Length") or 0)
        if n: self.rfile.read(n)
        if self.headers.get("X-Api-Key") != KEY:
            return self.send(401, {"success": False, "message": "invalid api key"})
        p = self.path.split("?")[0]
        f = ROUTES.get(p[len("/api/collector/"):]) if p.startswith("/api/collector/") else None
        if not f: return self.send(404, {"success": False, "message": "not found"})
        with LOCK: r = dict(success=True, message=f(), **STATE)
        self.send(200, r)

ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
