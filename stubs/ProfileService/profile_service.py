#!/usr/bin/env python3
"""Stand-in for the profile web service that LordaRix posts contact information and PC state to.

Serves POST /SetStateData over HTTPS on localhost. A request is accepted when its x-api-key header is the
service's api key, its x-amz-content-sha256 header is the SHA-256 of its body and its Authorization header
carries the AWS Signature Version 4 of the request as received (method, path, the headers it names, body;
LordaRix's credential names no access key, so the secret key is empty); the CacheDetails of an accepted
request is kept as <store>/<SessionId>.json and answered with {"FaultItemList": []}, a request without
SessionId with a Fault. Prints "listening on localhost:<port>" once it serves (port 0: a free one).

    profile_service.py --cert cert.pem --key key.pem --api-key KEY --store DIR [--port 8443]
"""
import argparse
import hashlib
import hmac
import http.server
import json
import os
import re
import ssl
import sys


def hmac_sha256(key, text):
    return hmac.new(key, text.encode("utf-8"), hashlib.sha256).digest()


def fault(status_text, return_code):
    return {"FaultItemList": [{"Origin": "SetStateData", "ReturnCode": return_code, "StatusText": status_text,
                               "DebugMessage": status_text, "DebugStackTrace": ""}]}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/SetStateData":
            return self.answer(404, {"message": "Not Found"})
        if not hmac.compare_digest(self.headers.get("x-api-key", "").encode(), self.server.api_key.encode()):
            return self.answer(403, {"message": "Forbidden"})
        if self.headers.get("x-amz-content-sha256", "") != hashlib.sha256(body).hexdigest():
            return self.answer(400, fault("x-amz-content-sha256 is not the SHA-256 of the body", "400"))
        if not self.signature_matches(body):
            return self.answer(403, {"message": "The request signature does not match the signature the service computed"})
        try:
            details = json.loads(body.decode("utf-8"))["CacheDetails"]
        except (ValueError, KeyError, TypeError):
            return self.answer(400, fault("The body is no SetCacheRequest", "400"))
        session_id = details.get("SessionId") or ""
        if not session_id:
            return self.answer(200, fault("SessionId is required", "MissingSessionId"))
        if not re.fullmatch(r"[A-Za-z0-9-]+", session_id):
            return self.answer(200, fault("SessionId is no GUID", "InvalidSessionId"))
        path = os.path.join(self.server.store, session_id + ".json")
        with open(path + ".tmp", "w", encoding="utf-8") as stored:
            json.dump(details, stored, ensure_ascii=False)
        os.replace(path + ".tmp", path)
        self.answer(200, {"FaultItemList": []})

    def signature_matches(self, body):
        authorization = re.fullmatch(r"AWS4-HMAC-SHA256 Credential=[^/]*/(\d{8})/([^/]+)/([^/]+)/aws4_request, "
                                     r"SignedHeaders=([a-z0-9;-]+), Signature=([0-9a-f]{64})", self.headers.get("Authorization", ""))
        if not authorization:
            return False
        date, region, service, signed_headers, signature = authorization.groups()
        headers = "".join(name + ":" + " ".join(self.headers.get(name, "").split()) + "\n" for name in signed_headers.split(";"))
        request = "\n".join([self.command, self.path, "", headers, signed_headers, hashlib.sha256(body).hexdigest()])
        scope = "/".join([date, region, service, "aws4_request"])
        text = "\n".join(["AWS4-HMAC-SHA256", self.headers.get("x-amz-date", ""), scope, hashlib.sha256(request.encode("utf-8")).hexdigest()])
        key = b"AWS4"
        for part in (date, region, service, "aws4_request"):
            key = hmac_sha256(key, part)
        return hmac.compare_digest(hmac_sha256(key, text).hex(), signature)

    def answer(self, status, content):
        data = json.dumps(content).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write("profile service: " + format % args + "\n")


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the profile web service (POST /SetStateData).")
    parser.add_argument("--cert", required=True, help="PEM certificate for localhost")
    parser.add_argument("--key", required=True, help="PEM private key of the certificate")
    parser.add_argument("--api-key", required=True, help="the x-api-key a request must carry")
    parser.add_argument("--store", required=True, help="folder that keeps each accepted CacheDetails")
    parser.add_argument("--port", type=int, default=0, help="port on localhost; 0 takes a free one")
    options = parser.parse_args()

    os.makedirs(options.store, exist_ok=True)
    server = http.server.HTTPServer(("localhost", options.port), Handler)
    server.api_key, server.store = options.api_key, options.store
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(options.cert, options.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on localhost:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
