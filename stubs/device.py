#!/usr/bin/env python3
"""Stand-in for a display device: prints and records each patient call (PlayerCall JSON) it is sent.

Listens on 127.0.0.1 and the port given; every call is one line in the --log file and the console.
"""
import argparse, socketserver


class Device(socketserver.StreamRequestHandler):
    def handle(self):
        call = self.rfile.read().decode(errors="replace")
        print(call, flush=True)
        with open(args.log, "a") as log:
            log.write(call + "\n")


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=7473)
    parser.add_argument("--log", default="device.log")
    args = parser.parse_args()
    print(f"display device stand-in on 127.0.0.1:{args.port}", flush=True)
    socketserver.ThreadingTCPServer(("127.0.0.1", args.port), Device).serve_forever()
