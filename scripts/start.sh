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
echo "Ad Hoc Reporting on http://127.0.0.1:$port/Applet.aspx?name=Welririx.Core.Reporting.AdhocReportingApplet"
wait
