#!/usr/bin/env python3
"""Discord client stand-in: an IPC listener on $XDG_RUNTIME_DIR/discord-ipc-0.

usage: discord-ipc.py LOG_FILE

Frames are a little-endian opcode and length, then JSON. It answers the handshake with a READY
dispatch, each command frame with its reply (same cmd and nonce), and PING with PONG. Like
Discord, it drops a client's presence when its connection closes. Each connection and each
activity are written to LOG_FILE, one JSON line each:
  {"conn": 1, "handshake": "<client id>"}
  {"conn": 1, "activity": {...}}                    (null when the client clears its presence)
  {"conn": 1, "activity": null, "closed": true}     (the connection closed)
"""
import json
import os
import socket
import struct
import sys
import threading

HANDSHAKE, FRAME, CLOSE, PING, PONG = range(5)
lock = threading.Lock()


def recv_exact(conn, n):
    data = b""
    while len(data) < n:
        chunk = conn.recv(n - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def send(conn, op, payload):
    data = json.dumps(payload).encode()
    conn.sendall(struct.pack("<ii", op, len(data)) + data)


def log(path, entry):
    with lock, open(path, "a") as f:
        f.write(json.dumps(entry, ensure_ascii=False) + "\n")


def serve(conn, number, log_path):
    with conn:
        while True:
            header = recv_exact(conn, 8)
            op, length = struct.unpack("<ii", header) if header else (CLOSE, 0)
            body = recv_exact(conn, length) if length else b""
            if op == CLOSE or body is None:
                log(log_path, {"conn": number, "activity": None, "closed": True})
                return
            message = json.loads(body) if body else {}
            if op == HANDSHAKE:
                log(log_path, {"conn": number, "handshake": message.get("client_id")})
                send(conn, FRAME, {"cmd": "DISPATCH", "evt": "READY", "nonce": None, "data": {
                    "v": 1,
                    "config": {"cdn_host": "127.0.0.1", "api_endpoint": "//127.0.0.1/api", "environment": "stand-in"},
                    "user": {"id": "1", "username": "stand-in", "discriminator": "0001", "avatar": None}}})
            elif op == FRAME:
                args = message.get("args") or {}
                if message.get("cmd") == "SET_ACTIVITY":
                    log(log_path, {"conn": number, "activity": args.get("activity")})
                send(conn, FRAME, {"cmd": message.get("cmd"), "nonce": message.get("nonce"), "evt": None,
                                   "data": args.get("activity")})
            elif op == PING:
                send(conn, PONG, message)


def main(log_path):
    path = os.path.join(os.environ.get("XDG_RUNTIME_DIR", "/tmp"), "discord-ipc-0")
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen(8)
    number = 0
    while True:
        conn, _ = server.accept()
        number += 1
        threading.Thread(target=serve, args=(conn, number, log_path), daemon=True).start()


if __name__ == "__main__":
    main(sys.argv[1])
