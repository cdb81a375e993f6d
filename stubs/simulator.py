# Plain stand-in for the device simulator gateway (not the real thing).
# Keeps everything in memory only: per-address state (devices, logs, events, error log, stats).
import json, sys, time, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

if len(sys.argv) < 3: sys.exit("usage: python3 stubs/simulator.py GATEWAY_PORT ADDRESS_PORT [ADDRESS_PORT...]")
GW, PORTS = int(sys.argv[1]), [int(p) for p in sys.argv[2:]]
LOCK = threading.RLock()

def now(): return time.strftime("%Y-%m-%d %H:%M:%S")

def dev(code, prog="O0001"): return dict(deviceCode=code, status="idle", program=prog, partCount=0)

def fresh(p):
    return dict(port=p, name=f"sim-{p}", running=False, interval=5, network=True, mode="normal",
                devices=[dev(f"SIM{p}-{i}") for i in (1, 2)], logs=[], events=[], errors=[],
                stats=dict(ticks=0, events=0, errors=0))

ADDRESSES = {p: fresh(p) for p in PORTS}
LAST = dict.fromkeys(PORTS, 0)

def add(lst, item): lst.append(dict(time=now(), **item)); del lst[:-200]
def log(a, msg): add(a["logs"], dict(message=msg))
def ok(msg=None, **kw): return dict(success=True, **({"message": msg} if msg else {}), **kw)
def err(code, msg): return code, dict(success=False, message=msg)
def find(a, c): return next((d for d in a["devices"] if d["deviceCode"] == c), None)
FIELDS = ("port", "name", "running", "interval", "network", "mode")
def status(a): return {k: a[k] for k in FIELDS + ("devices",)}

def stats(a):
    return dict(a["stats"], totalParts=sum(d["partCount"] for d in a["devices"]),
                deviceCount=len(a["devices"]), running=a["running"])

def run(a, on):
    a["running"] = on; LAST[a["port"]] = time.time()
    for d in a["devices"]: d["status"] = "running" if on else "idle"
    log(a, "started" if on else "stopped")
    return ok("started" if on else "stopped", running=on)

def event(a, b):
    t, c = b.get("type"), b.get("deviceCode")
    if not t: return err(400, "type required")
    d = find(a, c) if c else None
    if c and not d: return err(404, "device not found")
    for x in [d] if d else a["devices"]:
        if t == "alarm": x["status"] = "alarm"
        if t == "recover": x["status"] = "running" if a["running"] else "idle"
    add(a["events"], dict(type=t, deviceCode=c, message=b.get("message")))
    a["stats"]["events"] += 1; log(a, f"event {t} {c or 'all'}")
    return ok("event recorded")

def interval(a, b):
    v = b.get("interval")
    if type(v) not in (int, float) or not 0 < v < 1e6: return err(400, "interval must be a number > 0")
    a["interval"] = v; log(a, f"interval {v}"); return ok("interval set", interval=v)

def network(a, b):
    v = b.get("online")
    if type(v) is not bool: return err(400, "online must be true or false")
    a["network"] = v; log(a, f"network {'online' if v else 'offline'}"); return ok("network set", network=v)

def mode(a, b):
    v = b.get("mode")
    if not isinstance(v, str) or not v: return err(400, "mode required")
    a["mode"] = v; log(a, f"mode {v}"); return ok("mode set", mode=v)

def add_dev(a, b):
    c = b.get("deviceCode")
    if not isinstance(c, str) or not c: return err(400, "deviceCode required")
    if find(a, c): return err(400, "device already exists")
    d = dev(c, b.get("program") or "O0001")
    if a["running"]: d["status"] = "running"
    a["devices"].append(d); log(a, f"add device {c}"); return ok("device added", device=d)

def rm_dev(a, b):
    d = find(a, b.get("deviceCode"))
    if not d: return err(404, "device not found")
    a["devices"].remove(d); log(a, f"remove device {d['deviceCode']}"); return ok("device removed")

def summary(a):
    return ok(**status(a), stats=stats(a), logs=a["logs"][-20:], events=a["events"], errors=a["errors"])

ADDRESS_ROUTES = {
    ("GET", "status"): lambda a, b: ok(**status(a)),
    ("POST", "start"): lambda a, b: run(a, True),
    ("POST", "stop"): lambda a, b: run(a, False),
    ("POST", "event"): event, ("POST", "interval"): interval,
    ("POST", "network"): network, ("POST", "mode"): mode,
    ("GET", "logs"): lambda a, b: ok(logs=a["logs"]),
    ("GET", "stats"): lambda a, b: ok(**stats(a)),
    ("POST", "add-device"): add_dev, ("POST", "remove-device"): rm_dev,
    ("GET", "event-history"): lambda a, b: ok(events=a["events"]),
    ("GET", "full-summary"): lambda a, b: summary(a),
    ("GET", "error-log"): lambda a, b: ok(errors=a["errors"]),
}

def run_one(b, on):
    if "port" not in b: return err(400, "port required")
    a = next((a for a in ADDRESSES.values() if str(a["port"]) == str(b["port"])), None)
    return run(a, on) if a else err(404, "unknown port")

def reload(b):
    for p in PORTS: ADDRESSES[p] = fresh(p)
    return ok("reloaded", count=len(PORTS))

GATEWAY_ROUTES = {
    ("GET", "status"): lambda b: ok(addresses=[dict({k: a[k] for k in FIELDS}, deviceCount=len(a["devices"]))
                                               for a in ADDRESSES.values()]),
    ("GET", "db-addresses"): lambda b: ok(addresses=[dict(port=a["port"], name=a["name"], running=a["running"])
                                                     for a in ADDRESSES.values()]),
    ("POST", "start-address"): lambda b: run_one(b, True),
    ("POST", "stop-address"): lambda b: run_one(b, False),
    ("POST", "start-all"): lambda b: ok("all started", count=len([run(a, True) for a in ADDRESSES.values()])),
    ("POST", "stop-all"): lambda b: ok("all stopped", count=len([run(a, False) for a in ADDRESSES.values()])),
    ("POST", "reload-db"): reload,
}

class Handler(BaseHTTPRequestHandler):
    def log_message(self, *a): pass
    def do_GET(self): self.go("GET")
    def do_POST(self): self.go("POST")
    def go(self, m):
        n = int(self.headers.get("Content-Length") or 0)
        try: b = json.loads(self.rfile.read(n) or b"{}")
        except ValueError: b = {}
        if not isinstance(b, dict): b = {}
        p, pre, port = self.path.split("?")[0], "/admin/api/", self.server.server_address[1]
        key = (m, p[len(pre):] if p.startswith(pre) else None)
        with LOCK:
            if port == GW: f = GATEWAY_ROUTES.get(key); r = f and f(b)
            else: f = ADDRESS_ROUTES.get(key); r = f and f(ADDRESSES[port], b)
        c, r = r if isinstance(r, tuple) else (200, r) if f else err(404, "not found")
        body = json.dumps(r).encode()
        self.send_response(c)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers(); self.wfile.write(body)

def ticker(p):
    while True:
        time.sleep(0.2)
        with LOCK:
            a = ADDRESSES[p]
            if not a["running"] or time.time() - LAST[p] < a["interval"]: continue
            LAST[p] = time.time()
            if a["network"]:
                a["stats"]["ticks"] += 1
                for d in a["devices"]:
                    if d["status"] == "running": d["partCount"] += 1
            else:
                a["stats"]["errors"] += 1; add(a["errors"], dict(message="network offline"))

for p in [GW] + PORTS:
    s = ThreadingHTTPServer(("127.0.0.1", p), Handler)
    threading.Thread(target=s.serve_forever, daemon=True).start()
    if p != GW: threading.Thread(target=ticker, args=(p,), daemon=True).start()
while True: time.sleep(3600)
