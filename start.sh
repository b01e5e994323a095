#!/usr/bin/env bash
# Starts the service in the foreground until stopped: fastcgi-mono-server4 serving src/, and nginx in front
# of it on 127.0.0.1:$PORT (default 8080). FASTCGI_PORT (default PORT+1) is the port between the two;
# FILEEXCHANGER_AUTH_TOKEN is the token that the stand-in validator accepts.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-$((port + 1))}
dotnet build src/FileExchanger.csproj -nologo -v q >&2
run=$(mktemp -d)
chmod 755 "$run"
cat > "$run/nginx.conf" <<EOF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  # Above MaxFileSize in src/UploadConfigurations.json, so that the service's own size check answers.
  client_max_body_size 2m;
  server {
    listen 127.0.0.1:$port;
    root $PWD/src;
    location / {
      fastcgi_pass 127.0.0.1:$fastcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOF
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$fastcgi_port &
fastcgi=$!
nginx -c "$run/nginx.conf" &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
wait -n
