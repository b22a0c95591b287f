#!/usr/bin/env bash
# Starts the site, then runs the tests of tests/ against it.
set -euo pipefail
cd "$(dirname "$0")"
./start.sh
if [ -f tests/tests.csproj ]; then
    BILLING_URL=${BILLING_URL:-http://127.0.0.1:${PORT:-8080}/} dotnet test tests/tests.csproj
fi
