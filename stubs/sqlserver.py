#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server, which can't be had here: a TDS server on 127.0.0.1:1433 that takes
# what Mono's SqlClient sends for ODS_PerExcuse_DataReader (sp_executesql RPCs), hands the statements
# to SQLite and sends its results back. Usage: sqlserver.py FILE.sql... (the schema, then rows).
import re, socketserver, sqlite3, struct, sys

DB = 'file:personal?mode=memory&cache=shared'
COLLATION = b'\x09\x04\xd0\x00\x34'
TYPES = {int: b'\x26\x04', str: b'\xe7\x40\x1f' + COLLATION}  # INTN(4), NVARCHAR(4000)


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def done(token, status, count=0):
    return struct.pack('<BHHQ', token, status, 0xC1, count)


def value(kind, v):
    if v is None:
        return b'\xff\xff' if kind is str else b'\x00'
    if kind is int:
        return b'\x04' + struct.pack('<i', v)
    text = str(v).encode('utf-16-le')
    return struct.pack('<H', len(text)) + text


def result(cursor):
    rows = cursor.fetchall()
    kinds = [str if any(isinstance(r[i], str) for r in rows) else int for i in range(len(cursor.description))]
    out = b'\x81' + struct.pack('<H', len(kinds))
    for column, kind in zip(cursor.description, kinds):
        out += b'\x00\x00\x00\x00\x01\x00' + TYPES[kind] + b_varchar(column[0])
    for row in rows:
        out += b'\xd1' + b''.join(value(kind, v) for kind, v in zip(kinds, row))
    return out + done(0xFD, 0x11, len(rows))


def translate(statement):
    # SELECT IDENTITY(int, 1, 1) AS n, ... INTO #t ... ORDER BY x  ->  CREATE TEMP TABLE t AS SELECT ROW_NUMBER() ...
    statement = re.sub(r'SELECT IDENTITY\(int, 1, 1\) AS (\w+),(.*) INTO (#\w+)(.* ORDER BY (.*))',
                       r'CREATE TEMP TABLE \3 AS SELECT ROW_NUMBER() OVER (ORDER BY \5) AS \1,\2\4', statement, flags=re.S | re.I)
    return statement.replace('#', '')


class Session(socketserver.StreamRequestHandler):
    def send(self, data):
        for i in range(0, len(data), 4088):
            chunk = data[i:i + 4088]
            self.wfile.write(struct.pack('>BBHHBB', 4, i + 4088 >= len(data), len(chunk) + 8, 0, 1, 0) + chunk)

    def execute(self, data):
        p = struct.unpack('<I', data[:4])[0] + 6  # ALL_HEADERS, ProcID 10 (sp_executesql), option flags
        params = []
        while p < len(data):
            name = data[p + 1:p + 1 + data[p] * 2].decode('utf-16-le')
            p += 2 + data[p] * 2
            if data[p] == 0x26:  # INTN
                size = data[p + 2]
                params.append((name, int.from_bytes(data[p + 3:p + 3 + size], 'little', signed=True) if size else None))
                p += 3 + size
            else:  # NVARCHAR: max length, collation, length, text
                size = struct.unpack('<H', data[p + 8:p + 10])[0]
                params.append((name, None if size == 0xFFFF else data[p + 10:p + 10 + size].decode('utf-16-le')))
                p += 10 + size % 0xFFFF
        args = {name[1:]: v for name, v in params[2:]}
        out = b''
        for statement in params[0][1].split(';'):
            if statement.strip():
                cursor = self.db.execute(translate(statement), args)
                out += result(cursor) if cursor.description else done(0xFD, 0x01)
        return out + done(0xFE, 0)

    def handle(self):
        self.db = sqlite3.connect(DB, uri=True, isolation_level=None)
        while True:
            kind, data = None, b''
            while kind is None or not head[1] & 1:
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind = head[0]
                data += self.rfile.read(struct.unpack('>H', head[2:4])[0] - 8)
            if kind == 0x12:  # PRELOGIN: version, encryption NOT_SUP
                self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff\x0f\x00\x00\x00\x00\x00\x02')
            elif kind == 0x10:  # LOGIN7: ENVCHANGE collation, LOGINACK TDS 7.4, DONE
                self.send(b'\xe3\x08\x00\x07\x05' + COLLATION + b'\x00' +
                          b'\xad\x12\x00\x01\x74\x00\x00\x04' + b_varchar('stub') + b'\x01\x00\x00\x00' + done(0xFD, 0))
            elif kind == 0x03:  # RPC
                self.send(self.execute(data))


keep = sqlite3.connect(DB, uri=True)
for name in sys.argv[1:]:
    keep.executescript(open(name, encoding='utf-8').read())
socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Session).serve_forever()
