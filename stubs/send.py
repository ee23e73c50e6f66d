#!/usr/bin/env python3
"""Stand-in for the manager window, a peer service and a display board: sends one message to the
service on 127.0.0.1 and prints any answer.

  send.py tcp PORT JSON              one TCP command (e.g. {"MessageType":"PingRequest"})
  send.py udp PORT FILE              a file's bytes as one UDP datagram (e.g. an LED call XML)
  send.py register PEER_PORT PORT    asks the service on PEER_PORT for its own record and sends it
                                     as that peer's ServiceRegistration to the UDP port PORT
  send.py frame LINE1 LINE2 DEVICE   writes a display-board frame with the two lines to DEVICE
                                     (the other end of a serial line, e.g. a socat pseudo-terminal)
"""
import json, socket, sys


def tcp(port, message):
    with socket.create_connection(("127.0.0.1", int(port))) as connection:
        connection.sendall(message.encode() + b"\n")
        connection.shutdown(socket.SHUT_WR)
        return connection.makefile().read().strip()


def udp(port, data):
    with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as sender:
        sender.sendto(data, ("127.0.0.1", int(port)))


def frame(line_one, line_two):
    width = max(len(line_one), len(line_two))
    body = b"".join(bytes([0x41, ord(a), 0x41, ord(b)]) for a, b in zip(line_one.ljust(width), line_two.ljust(width)))
    return bytes([0x10, 0xFF, 0x01, 0xFE, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16]) + body + bytes([0xFF, 0xF4, 0x0B])


if __name__ == "__main__":
    verb = sys.argv[1] if len(sys.argv) > 1 else ""
    if verb == "tcp":
        print(tcp(sys.argv[2], sys.argv[3]))
    elif verb == "udp":
        udp(sys.argv[2], open(sys.argv[3], "rb").read())
    elif verb == "register":
        peer = json.loads(tcp(sys.argv[2], json.dumps({"MessageType": "GetConnectedServices", "Data": None, "Sender": {"IP": "127.0.0.1", "Port": 0}})))["Data"][0]
        udp(sys.argv[3], json.dumps({"MessageType": "ServiceRegistration", "Data": peer, "Sender": {"IP": peer["IP"], "Port": peer["Port"], "MachineName": peer["MachineName"]}, "ResponseRequired": True}).encode("ascii"))
    elif verb == "frame":
        with open(sys.argv[4], "wb") as device:
            device.write(frame(sys.argv[2], sys.argv[3]))
    else:
        print(__doc__)
