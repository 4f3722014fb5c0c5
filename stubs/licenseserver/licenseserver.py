#!/usr/bin/env python3
# Stands in for the licence server: the WCF service IAuthorizationSvc (basicHttpBinding, SOAP 1.1)
# that LicenseManager calls through AuthorizationSvcClient at the endpoint
# AUTHORIZATION_SERVICE_ENDPOINT. It always refuses: every call is answered with a SOAP fault whose
# code is KeyNotFound, so no key is ever accepted and no secure keys are handed out.
# Usage: licenseserver.py [port]   (listens on 127.0.0.1, port 8733 unless given)
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FAULT = (b'<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body><s:Fault>'
         b'<faultcode xmlns:a="http://schemas.microsoft.com/ws/2005/05/addressing/none">a:KeyNotFound</faultcode>'
         b'<faultstring xml:lang="en-US">KeyNotFound</faultstring>'
         b'</s:Fault></s:Body></s:Envelope>')


class Refuse(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get('Content-Length', 0)))
        self.send_response(500)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(FAULT)))
        self.end_headers()
        self.wfile.write(FAULT)

    def log_message(self, format, *args):
        sys.stderr.write('licenseserver: %s %s\n' % (self.headers.get('SOAPAction', ''), format % args))


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8733), Refuse).serve_forever()
