#!/usr/bin/env bash
# Builds and runs the tests against a throwaway PostgreSQL on 127.0.0.1:55432, removed afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
dir=$(mktemp -d /tmp/card-pg.XXXXXX)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
stop() {
    runuser -u postgres -- "$bin/pg_ctl" -D "$dir" -m immediate stop >/dev/null 2>&1 || pg_ctl -D "$dir" -m immediate stop >/dev/null 2>&1 || true
    rm -rf "$dir"
}
trap stop EXIT
bash scripts/postgres.sh "$dir" 55432
export CARD_TEST_DB="Host=127.0.0.1;Port=55432;Database=card;Username=card;Password=card"
dotnet test tests/Brarovo.Card.Tests.csproj "$@"
