# Stand-in for the vendor's web site: answers 200 to any GET, reached by the program through http_proxy.
import http.server, sys

class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"OK")

http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
