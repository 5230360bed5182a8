#!/usr/bin/env bash
# Builds and runs the tests against a throwaway PostgreSQL on 127.0.0.1:55432 (CARD_TEST_PORT),
# removed afterwards. Arguments go to dotnet test (e.g. --filter PosTests).
set -euo pipefail
cd "$(dirname "$0")/.."
dir=$(mktemp -d /tmp/card-pg.XXXXXX)
port=${CARD_TEST_PORT:-55432}
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
stop() {
    runuser -u postgres -- "$bin/pg_ctl" -D "$dir" -m immediate stop >/dev/null 2>&1 || pg_ctl -D "$dir" -m immediate stop >/dev/null 2>&1 || true
    rm -rf "$dir"
}
trap stop EXIT
bash scripts/postgres.sh "$dir" "$port"
export CARD_TEST_DB="Host=127.0.0.1;Port=$port;Database=card;Username=card;Password=card"
dotnet test tests/Brarovo.Card.Tests.csproj "$@"
