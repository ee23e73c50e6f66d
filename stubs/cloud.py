#!/usr/bin/env python3
"""Stand-in for the Mivabex cloud (Connect and admin) that the service talks to over HTTP.

Listens on 127.0.0.1 only. Every request is recorded, one line each, to <data>/cloud.log and the
console. Answers come from the data folder the user writes:
  queue/                 requests for the service, one JSON file each, answered oldest first and once
  admin/                 admin actions, one JSON file each (an action object), all handed out at the next check-in
  pms-settings.json      {"<Provider>/<Site>": {...integration settings...}}
  calling-settings.json  {"<Provider>/<Site>": [...clinician replacements...]}
A request whose bearer token does not verify (HS256 over header.payload with --secret, not expired)
is answered {"message": "Not authenticated"}.
"""
import argparse, base64, hashlib, hmac, json, os, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

args = None


def record(line):
    print(line, flush=True)
    with open(os.path.join(args.data, "cloud.log"), "a") as log:
        log.write(line + "\n")


def token_ok(header):
    if not header or not header.startswith("Bearer "):
        return False
    parts = header[len("Bearer "):].split(".")
    if len(parts) != 3:
        return False
    signed = hmac.new(args.secret.encode(), (parts[0] + "." + parts[1]).encode(), hashlib.sha256).digest()
    expected = base64.b64encode(signed).decode().replace("=", "").replace("/", "_").replace("+", "-")
    if not hmac.compare_digest(expected, parts[2]):
        return False
    payload = parts[1].replace("-", "+").replace("_", "/")
    claims = json.loads(base64.b64decode(payload + "=" * (-len(payload) % 4)))
    return claims.get("exp", 0) > time.time()


def load(name, default):
    path = os.path.join(args.data, name)
    if not os.path.exists(path):
        return default
    with open(path) as data:
        return json.load(data)


def take(folder, count=None):
    """Removes and returns the oldest waiting files' JSON, oldest first."""
    path = os.path.join(args.data, folder)
    os.makedirs(path, exist_ok=True)
    names = sorted(os.listdir(path), key=lambda name: (os.path.getmtime(os.path.join(path, name)), name))
    taken = []
    for name in names[:count]:
        with open(os.path.join(path, name)) as waiting:
            taken.append(json.load(waiting))
        os.remove(os.path.join(path, name))
    return taken


class Cloud(BaseHTTPRequestHandler):
    def answer(self, body):
        data = json.dumps(body).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode() if length else ""
        record(f"{self.command} {self.path} {body}")
        if not token_ok(self.headers.get("Authorization")):
            return self.answer({"message": "Not authenticated"})
        url = urlparse(self.path)
        if url.path.endswith("/integration-request/parental-nagging"):
            waiting = take("queue", 1)
            return self.answer(waiting[0] if waiting else {"parentalNagging": {"requestType": "yourMomWasWorried", "requestId": "none"}})
        if url.path.endswith("/integration-request/pms-settings"):
            asked = json.loads(body or "{}")
            key = f"{asked.get('provider')}/{asked.get('site')}"
            return self.answer({"settings": load("pms-settings.json", {}).get(key)})
        if url.path.endswith("/integration-request/calling-settings"):
            query = parse_qs(url.query)
            key = f"{query.get('provider', [''])[0]}/{query.get('site', [''])[0]}"
            return self.answer({"clinicianReplacementList": load("calling-settings.json", {}).get(key, [])})
        if url.path.endswith("/client-services/integration-check-in"):
            return self.answer({"actions": take("admin")})
        return self.answer({})

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = handle_any

    def log_message(self, *_):
        pass


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--data", default="stubs/data/cloud")
    parser.add_argument("--port", type=int, default=8470)
    parser.add_argument("--secret", default="<SECRET_KEY>")
    args = parser.parse_args()
    print(f"cloud stand-in on 127.0.0.1:{args.port}, data {args.data}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", args.port), Cloud).serve_forever()
