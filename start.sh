#!/usr/bin/env bash
# Builds the site, starts the SQL Server stand-in on db/schema.sql (and on any extra .sql files given), the
# FastCGI server (Mono's ASP.NET) and nginx, all on 127.0.0.1, prints the sign-in address and runs until stopped.
# Usage: bash start.sh [--web-port N] [--fcgi-port N] [extra.sql ...]
# Ports: web 8080 and FastCGI 9000 unless given; the SQL port is the one in src/Web.config's connection string.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
web_port=8080 fcgi_port=9000 extra=()
while [ $# -gt 0 ]; do
  case "$1" in
    --web-port) web_port=$2; shift 2 ;;
    --fcgi-port) fcgi_port=$2; shift 2 ;;
    *) extra+=("$(realpath "$1")"); shift ;;
  esac
done
sql_port=$(grep -o '127\.0\.0\.1,[0-9]*' src/Web.config | cut -d, -f2)
run="$root/run/$web_port"
mkdir -p "$run"
dotnet build src/MelriNo.Web.csproj -nologo -v q >/dev/null
dotnet build stubs/SqlServer -nologo -v q -o "$root/run/sqlserver" >/dev/null
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT INT TERM

dotnet "$root/run/sqlserver/SqlServer.dll" "$sql_port" "$run/db.sqlite" db/schema.sql "${extra[@]}" >"$run/sqlserver.log" 2>&1 &
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:"$fcgi_port" >"$run/fastcgi.log" 2>&1 &
cat >"$run/nginx.conf" <<CONF
user root;
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$web_port;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" &
for port in "$sql_port" "$fcgi_port" "$web_port"; do
  for _ in $(seq 1 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
echo "Sign in at http://127.0.0.1:$web_port/SignIn.axd?ReturnUrl=%2fFrmPrint02.aspx%3fMode%3d2%26RptFlag%3d52"
wait
