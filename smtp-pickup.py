#!/usr/bin/env python3
"""Takes mail over SMTP on 127.0.0.1:PORT and leaves each message as a .eml file in FOLDER.

Mono's SmtpClient does not read deliveryMethod from system.net/mailSettings (it always sends over
the network), so the start command runs this to make the site's mail land in its pickup folder.
Usage: smtp-pickup.py PORT FOLDER
"""
import os, socketserver, sys, time, uuid

class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 pickup")
        while True:
            line = self.rfile.readline().decode("utf-8", "replace").strip()
            verb = line[:4].upper()
            if not line or verb == "QUIT":
                self.reply("221 bye")
                return
            if verb == "DATA":
                self.reply("354 end with .")
                lines = []
                while True:
                    data = self.rfile.readline()
                    if data in (b".\r\n", b".\n", b""):
                        break
                    lines.append(data[1:] if data.startswith(b"..") else data)
                name = os.path.join(sys.argv[2], "%d-%s.eml" % (time.time() * 1000, uuid.uuid4().hex[:8]))
                with open(name, "wb") as mail:
                    mail.writelines(lines)
                self.reply("250 saved")
            elif verb == "EHLO":
                self.reply("250 pickup")
            else:
                self.reply("250 ok")

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Session).serve_forever()
