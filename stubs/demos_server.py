#!/usr/bin/env python3
"""Stand-in for the maker's demos server, which can't be had.

Serves on 127.0.0.1 the catalogue (stubs/catalogue.json, as /demos.json) and the demo packages it
lists (/packages/<name>.zip), for GET and HEAD. Each package is a zip built at start from
stubs/SampleDemo.cs with Mono's mcs, holding the demo under the version's LaunchFile name.
"{server}" in the catalogue becomes this server's address. Requests in proxy form (an absolute
URL) are answered the same way, so the server can also stand in for a proxy.

Usage: python3 stubs/demos_server.py [--port N]   (port 0 picks a free one; the port is printed)
"""
import argparse
import io
import json
import os
import subprocess
import sys
import tempfile
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))


def build_packages(catalogue):
    """Compiles the sample demo and zips it once for each version the catalogue lists."""
    with tempfile.TemporaryDirectory() as tmp:
        exe = os.path.join(tmp, "SampleDemo.exe")
        subprocess.run(["mcs", "-nologo", "-out:" + exe, os.path.join(HERE, "SampleDemo.cs")], check=True)
        with open(exe, "rb") as f:
            program = f.read()
    packages = {}
    for edition in catalogue:
        for demo in edition["Demos"]:
            for version in demo["Versions"]:
                name = version["DownloadUrl"].rsplit("/", 1)[-1]
                data = io.BytesIO()
                with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as package:
                    package.writestr(version["LaunchFile"], program)
                packages["/packages/" + name] = data.getvalue()
    return packages


class Handler(BaseHTTPRequestHandler):
    def send_body(self, with_body):
        path = urlsplit(self.path).path
        if path == "/demos.json":
            body, kind = self.server.catalogue_text.encode("utf-8"), "application/json"
        elif path in self.server.packages:
            body, kind = self.server.packages[path], "application/zip"
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if with_body:
            self.wfile.write(body)

    def do_GET(self):
        self.send_body(True)

    def do_HEAD(self):
        self.send_body(False)

    def log_message(self, format, *args):
        sys.stderr.write("demos_server: " + format % args + "\n")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8765)
    port = parser.parse_args().port

    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    address = "http://127.0.0.1:%d" % server.server_address[1]
    with open(os.path.join(HERE, "catalogue.json"), encoding="utf-8") as f:
        server.catalogue_text = f.read().replace("{server}", address)
    server.packages = build_packages(json.loads(server.catalogue_text))
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
