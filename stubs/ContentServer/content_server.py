#!/usr/bin/env python3
"""Small working replacement for the game's content-update server (ContentVersionAPI), for this machine only.

Usage: python3 stubs/ContentServer/content_server.py FOLDER [PORT]   (default port 8642, bound to 127.0.0.1)
The game reaches it as an HTTP proxy: start the host with http_proxy=http://127.0.0.1:PORT.

FOLDER holds version.txt (the content's LastVersion, a number) and the data files that version changes, at their
paths in the app's data (e.g. WorldData/WORLD1.xml). GET /ContentVersionAPI/<app>?currentVersion=V answers
{"LastVersion": ..., "HasUpdate": LastVersion > V, "ResourceList": [{"FileName": path, "Content": text}, ...]},
the list holding every file of FOLDER when there is an update, and nothing otherwise.
"""
import http.server
import json
import os
import sys
import urllib.parse

FOLDER = sys.argv[1]
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8642


def number(text):
    try:
        return float(text)
    except ValueError:
        return 0.0


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if not url.path.startswith("/ContentVersionAPI/"):
            self.send_error(404)
            return
        current = urllib.parse.parse_qs(url.query).get("currentVersion", ["0"])[0]
        with open(os.path.join(FOLDER, "version.txt")) as f:
            last = f.read().strip()
        resources = []
        has_update = number(last) > number(current)
        if has_update:
            for root, _, names in os.walk(FOLDER):
                for name in sorted(names):
                    path = os.path.join(root, name)
                    rel = os.path.relpath(path, FOLDER).replace(os.sep, "/")
                    if rel != "version.txt":
                        with open(path, encoding="utf-8") as f:
                            resources.append({"FileName": rel, "Content": f.read()})
        body = json.dumps({"LastVersion": last, "HasUpdate": has_update, "ResourceList": resources}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write("content server: " + (fmt % args) + "\n")


if __name__ == "__main__":
    server = http.server.HTTPServer(("127.0.0.1", PORT), Handler)
    print("content server on 127.0.0.1:%d serving %s" % (PORT, FOLDER), flush=True)
    server.serve_forever()
