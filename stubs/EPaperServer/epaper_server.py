#!/usr/bin/env python3
"""Stand-in for the Lancom Wireless ePaper Server: only POST /service/task.

Usage: epaper_server.py PORT FOLDER
Listens on 127.0.0.1:PORT. Each task (TaskOrder XML) is printed, and the last task of each
label id is written to FOLDER/<labelId>.xml. The answer is <Transaction><id>N</id></Transaction>
with N counting up; a body that is not XML gets 400.
"""
import http.server
import os
import sys
import xml.etree.ElementTree as ET


class TaskHandler(http.server.BaseHTTPRequestHandler):
    transaction = 0

    def do_POST(self):
        if self.path != "/service/task":
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            label_ids = [t.get("labelId") for t in ET.fromstring(body).iter("TemplateTask")]
        except ET.ParseError as error:
            self.send_error(400, "no XML: %s" % error)
            return
        for label_id in label_ids:
            with open(os.path.join(self.server.folder, "%s.xml" % label_id), "wb") as task_file:
                task_file.write(body)
        TaskHandler.transaction += 1
        print(body.decode("utf-8"), flush=True)
        answer = ("<Transaction><id>%d</id></Transaction>" % TaskHandler.transaction).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/xml")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


if __name__ == "__main__":
    server = http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), TaskHandler)
    server.folder = sys.argv[2]
    os.makedirs(server.folder, exist_ok=True)
    server.serve_forever()
