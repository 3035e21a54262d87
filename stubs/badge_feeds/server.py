"""Stand-in for the game site's two badge feeds, for trying and testing MissingBadges here.

Serves, on 127.0.0.1, from a JSON data file {"badges": [the full list as the site serves it],
"players": {name: [numbers of the badges earned]}}:
  GET /badges.json                 the full badge list
  GET /accounts/<name>/badges.json that player's [{"badge_id": ..., "created_at": ...}], 404 if unknown
It takes the proxy form of a request too (the absolute URL in the request line), so the program
keeps its real URLs and reaches it with http_proxy=http://127.0.0.1:<port>.
Usage: python3 server.py PORT [DATA_FILE]   (DATA_FILE defaults to sample.json beside this file)
"""
import json
import os
import re
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote, urlsplit


class FeedHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(self.server.data_file, encoding="utf-8") as f:
            data = json.load(f)
        path = urlsplit(self.path).path
        player = re.fullmatch(r"/accounts/([^/]+)/badges\.json", path)
        name = unquote(player.group(1)) if player else None
        if path == "/badges.json":
            self.send_json(data["badges"])
        elif name in data["players"]:
            created = datetime.fromtimestamp(os.path.getmtime(self.server.data_file), timezone.utc).isoformat()
            self.send_json([{"badge_id": n, "created_at": created} for n in data["players"][name]])
        else:
            self.send_error(404)

    def send_json(self, value):
        body = json.dumps(value).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), FeedHandler)
    server.data_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "sample.json")
    print("Serving badge feeds on 127.0.0.1:%d" % server.server_port, flush=True)
    server.serve_forever()
