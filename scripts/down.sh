#!/bin/bash
# Stops nginx, fastcgi-mono-server4 and MariaDB started by up.sh.
set -e
source "$(dirname "$0")/env.sh"
for p in nginx fastcgi mysql; do
  if alive "$RUN/$p.pid"; then
    pid=$(cat "$RUN/$p.pid"); kill "$pid"
    for i in $(seq 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
  fi
  rm -f "$RUN/$p.pid"
done
