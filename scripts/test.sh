#!/bin/bash
# The one command: build, fresh database, start, run all tests, stop. Exit code is the tests'.
set -e
D="$(dirname "$0")"
source "$D/env.sh"
"$D/build.sh"
"$D/down.sh"
rm -rf "$RUN/mysql"
"$D/up.sh"
set +e
"$D/runtests.sh" "$@"
rc=$?
"$D/down.sh"
exit $rc
