#!/usr/bin/env bash
# Builds the module into site/bin and serves site/ on 127.0.0.1: fastcgi-mono-server4 behind nginx.
# Usage: ./start-site.sh [port]   (default: the setting PORT, else 8080). Stops with Ctrl-C.
set -eu
cd "$(dirname "$0")"
port="${1:-${PORT:-8080}}"
fcgi=$((port + 1))
site="$PWD/site"
run="$(mktemp -d)"

dotnet build TradeLicense.csproj -nologo -v q -o site/bin >/dev/null

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    root $site;
    index Start.aspx;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fcgi /loglevels=Error > "$run/fastcgi.log" 2>&1 &
fcgi_pid=$!
nginx -c "$run/nginx.conf" -p "$run"
trap 'nginx -c "$run/nginx.conf" -p "$run" -s stop 2>/dev/null; kill $fcgi_pid 2>/dev/null' EXIT INT TERM
echo "http://127.0.0.1:$port/Start.aspx"
wait $fcgi_pid
