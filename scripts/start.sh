#!/bin/bash
# Builds and starts the program, then prints its address.
set -e
D="$(dirname "$0")"
source "$D/env.sh"
"$D/build.sh"
"$D/up.sh"
echo "Open $SITE/admin  (admin@example.com / admin)"
