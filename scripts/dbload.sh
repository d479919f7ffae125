#!/bin/bash
# Runs the given SQL files (default: all db/*.sql in name order) against the running database pal.
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
[ $# -gt 0 ] || set -- db/*.sql
for f in "$@"; do
  [ -f "$f" ] || continue
  echo "loading $f"
  $DB_ROOT pal < "$f"
done
