#!/usr/bin/env python3
# Does Chrome's part of native messaging and no more: frames one JSON message with its 4-byte
# little-endian length, runs the built host with stubs/ on PATH, and prints the decoded reply.
# Usage: python3 chrome-example.py '{"Action": "...", "Data": {...}}'
import os, struct, subprocess, sys

root = os.path.dirname(os.path.abspath(__file__))
program = os.path.join(root, "src/belrarix-control-panel-extension-console-app/bin/Debug/net10.0/belrarix-control-panel-extension-console-app")
env = dict(os.environ, PATH=os.path.join(root, "stubs") + os.pathsep + os.environ["PATH"])
message = sys.argv[1].encode("utf-8")

host = subprocess.Popen([program], stdin=subprocess.PIPE, stdout=subprocess.PIPE, env=env)
host.stdin.write(struct.pack("<I", len(message)) + message)
host.stdin.flush()
# Chrome keeps the host's input open until it has the reply.
header = host.stdout.read(4)
print(host.stdout.read(struct.unpack("<I", header)[0]).decode("utf-8") if len(header) == 4 else "(no reply: see the log)")
host.stdin.close()
host.wait()
