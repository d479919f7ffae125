#!/bin/bash
# Starts MariaDB (creating and loading it on first start), fastcgi-mono-server4 and nginx, unless already running.
set -e
source "$(dirname "$0")/env.sh"
ASROOT=""; [ "$(id -u)" = 0 ] && ASROOT="--user=root"
mkdir -p "$WEB/App_Data/mail" "$WEB/App_Data/sms" "$RUN/nginx"

if [ ! -d "$RUN/mysql/mysql" ]; then
  mariadb-install-db --no-defaults --datadir="$RUN/mysql" $ASROOT --lower-case-table-names=1 \
    --skip-test-db > "$RUN/mysql-install.log" 2>&1
fi
if ! alive "$RUN/mysql.pid"; then
  setsid mariadbd --no-defaults --datadir="$RUN/mysql" $ASROOT --lower-case-table-names=1 \
    --bind-address=127.0.0.1 --port="$DB_PORT" --socket="$DB_SOCK" --pid-file="$RUN/mysql.pid" \
    --log-error="$RUN/mysql.err" --tmpdir="$RUN" < /dev/null > /dev/null 2>&1 &
  for i in $(seq 60); do mariadb-admin --no-defaults --socket="$DB_SOCK" -u "$(id -un)" ping >/dev/null 2>&1 && break; sleep 0.5; done
fi
if [ ! -f "$RUN/mysql/pal.loaded" ]; then
  $DB_ROOT <<SQL
CREATE DATABASE IF NOT EXISTS pal CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'pal'@'127.0.0.1' IDENTIFIED BY 'pal';
CREATE USER IF NOT EXISTS 'pal'@'localhost' IDENTIFIED BY 'pal';
GRANT ALL PRIVILEGES ON pal.* TO 'pal'@'127.0.0.1';
GRANT ALL PRIVILEGES ON pal.* TO 'pal'@'localhost';
FLUSH PRIVILEGES;
SQL
  "$ROOT/scripts/dbload.sh"
  touch "$RUN/mysql/pal.loaded"
fi

if ! alive "$RUN/fastcgi.pid"; then
  rm -f "$RUN/fastcgi.pid"
  (cd "$WEB" && setsid bash -c 'echo $$ > "$0/fastcgi.pid"; exec fastcgi-mono-server4 "$@"' "$RUN" \
    /applications=/:"$WEB"/ /socket=tcp:127.0.0.1:$FCGI_PORT /logfile="$RUN/fastcgi.log" /loglevels=Standard &) \
    < /dev/null > "$RUN/fastcgi.out" 2>&1
  for i in $(seq 20); do [ -s "$RUN/fastcgi.pid" ] && break; sleep 0.2; done
fi

if ! alive "$RUN/nginx.pid"; then
  USERLINE=""; [ "$(id -u)" = 0 ] && USERLINE="user root;"
  cat > "$RUN/nginx.conf" <<CONF
$USERLINE
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log $RUN/nginx-access.log;
  client_max_body_size 100m;
  client_body_temp_path $RUN/nginx/body; fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy; uwsgi_temp_path $RUN/nginx/uwsgi; scgi_temp_path $RUN/nginx/scgi;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $WEB;
    location /lib/ { }
    location / { fastcgi_pass 127.0.0.1:$FCGI_PORT; include /etc/nginx/fastcgi_params;
                 fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
  }
}
CONF
  nginx -p "$RUN" -c "$RUN/nginx.conf" -e "$RUN/nginx-error.log"
fi

for i in $(seq 180); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "$SITE/admin" || true)
  case "$code" in 2*|3*) echo "site up: $SITE/admin"; exit 0;; esac
  sleep 1
done
echo "site did not answer (last HTTP $code); see $RUN/*.log" >&2; exit 1
