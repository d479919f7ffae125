#!/bin/bash
# Builds the framework and stand-ins into web/bin and the tests, and copies jQuery/Bootstrap/Font Awesome into web/lib.
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
dotnet build admin.slnx -c Debug
npm install --no-audit --no-fund --silent
mkdir -p web/lib/bootstrap
cp node_modules/jquery/dist/jquery.min.js web/lib/
cp -r node_modules/bootstrap/dist/. web/lib/bootstrap/
mkdir -p web/lib/font-awesome && cp -r node_modules/font-awesome/css node_modules/font-awesome/fonts web/lib/font-awesome/
