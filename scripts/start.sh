#!/usr/bin/env bash
# Starts the assembled web root (web/) on 127.0.0.1: nginx-light in front of mono-fastcgi-server4.
# Port: ADHOC_PORT (default 8080). Ctrl-C stops both.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
web="${ADHOC_WEBROOT:-$here/web}"
port="${ADHOC_PORT:-8080}"
fcgi_port="${ADHOC_FCGI_PORT:-$((port + 1000))}"
[ -f "$web/web.config" ] || bash "$here/scripts/build.sh"
run="$(mktemp -d)"
mkdir -p "$web/App_Data/Temp"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fcgi_port;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:"$fcgi_port" /printlog=false > "$run/fastcgi.log" 2>&1 &
fcgi=$!
nginx -c "$run/nginx.conf" &
ngx=$!
stop() { kill "$ngx" "$fcgi" 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$run"; }
trap stop EXIT INT TERM
# the first request creates the database (App_Data/welririx.db) from App_Data/schema/ when it is missing
for _ in $(seq 1 100); do
    status=""
    if { exec 3<>"/dev/tcp/127.0.0.1/$port"; } 2>/dev/null; then
        printf 'GET /Applet.aspx HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n' >&3
        read -r _ status _ <&3 || true
        exec 3>&-
    fi
    [ -n "$status" ] && [ "$status" != 502 ] && break
    sleep 0.2
done
echo "Ad Hoc Reporting on http://127.0.0.1:$port/Applet.aspx?name=Welririx.Core.Reporting.AdhocReportingApplet"
wait
