#!/bin/bash
# Starts the site on http://127.0.0.1:8080/: the SQL Server stand-in loaded with the schema and the given
# .sql files of rows (stubs/sample.sql by default), Mono's ASP.NET and nginx before it. Ctrl-C stops all.
cd "$(dirname "$0")"
trap 'kill 0' EXIT
python3 stubs/sqlserver.py src/App_Data/PerExcuse.sql "${@:-stubs/sample.sql}" &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
wait
