#!/usr/bin/env python3
"""更新服务器与广告服务的替身（stand-in）：开发商的服务器此处不可得。
只用 Python 3 标准库，只监听 127.0.0.1，所有回答都由所服务的文件夹算出：
  /version        该文件夹中 ejourney.dll（SQLite 数据文件）的 DATA_DATE
  /update.zip     由该 ejourney.dll 现做的 zip，条目名 ejourney.dll
  /ad             该文件夹中 ads.json 的内容（没有时为空数组 []）
  /adimage?id=N   该文件夹中以广告编号命名的图片文件 N.*
用法：python3 stubs/update_server.py 文件夹 端口
"""
import glob
import http.server
import io
import os
import sqlite3
import sys
import urllib.parse
import zipfile

FOLDER = os.path.abspath(sys.argv[1])
DATA = os.path.join(FOLDER, 'ejourney.dll')


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        if url.path == '/version':
            with sqlite3.connect('file:%s?mode=ro' % urllib.parse.quote(DATA), uri=True) as conn:
                value = conn.execute("select value from soft_info where name='DATA_DATE'").fetchone()[0]
            self.answer(str(value).encode())
        elif url.path == '/update.zip':
            buf = io.BytesIO()
            with zipfile.ZipFile(buf, 'w', zipfile.ZIP_DEFLATED) as zf:
                zf.write(DATA, 'ejourney.dll')
            self.answer(buf.getvalue(), 'application/zip')
        elif url.path == '/ad':
            path = os.path.join(FOLDER, 'ads.json')
            body = open(path, 'rb').read() if os.path.exists(path) else b'[]'
            self.answer(body, 'application/json; charset=utf-8')
        elif url.path == '/adimage' and query.get('id', [''])[0].isdigit():
            files = glob.glob(os.path.join(FOLDER, query['id'][0] + '.*'))
            if files:
                self.answer(open(files[0], 'rb').read(), 'application/octet-stream')
            else:
                self.send_error(404)
        else:
            self.send_error(404)

    def answer(self, body, content_type='text/plain'):
        self.send_response(200)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])), Handler).serve_forever()
