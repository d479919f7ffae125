# Shared settings for the scripts (sourced, not run).
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/run"; WEB="$ROOT/web"
DB_PORT="$(grep -o 'Port=[0-9]*' "$WEB/Web.config" | head -1 | cut -d= -f2)"
DB_SOCK="$RUN/mysql.sock"; FCGI_PORT="${FCGI_PORT:-9000}"; SITE_PORT="${SITE_PORT:-8080}"
SITE="http://127.0.0.1:$SITE_PORT"; export SITE_URL="$SITE"
DB_ROOT="mariadb --no-defaults --socket=$DB_SOCK -u $(id -un)"
alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
mkdir -p "$RUN"
