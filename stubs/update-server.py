#!/usr/bin/env python3
# Stand-in for the update servers (updates.example, www.entryhub.example): a small HTTP server on
# 127.0.0.1 that answers a GET with the file of the folder ROOT named by the request's path,
# whatever the host, and 404 otherwise. The programs reach it through http_proxy, so the request
# line carries the whole URL. Usage: update-server.py PORT ROOT
import http.server
import os
import sys
import urllib.parse

port = int(sys.argv[1])
root = os.path.abspath(sys.argv[2])


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.urlsplit(self.path).path
        file = os.path.abspath(os.path.join(root, path.lstrip("/")))
        if not file.startswith(root + os.sep) or not os.path.isfile(file):
            self.send_error(404)
            return
        with open(file, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
