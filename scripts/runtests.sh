#!/bin/bash
# Runs the xunit tests (tests/bin) under mono against the running site; extra args go to xunit.console.
set -e
source "$(dirname "$0")/env.sh"
RUNNER="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
DLL="$(ls "$ROOT"/tests/bin/Debug/*/tests.dll "$ROOT"/tests/bin/Debug/tests.dll 2>/dev/null | head -1)"
set +e
mono "$RUNNER" "$DLL" -noshadow "$@" 2>&1 | tee "$RUN/tests.log"
rc=${PIPESTATUS[0]}
set -e
awk '/Total: /{gsub(",","");for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1);if($i=="Failed:")f+=$(i+1);if($i=="Errors:")e+=$(i+1);if($i=="Skipped:")s+=$(i+1)}}
     END{printf "%d passed, %d failed\n", t-f-e-s, f+e}' "$RUN/tests.log"
exit $rc
