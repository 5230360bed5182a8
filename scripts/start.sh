#!/usr/bin/env bash
# Builds and starts the card server. When nothing answers at 127.0.0.1:5432 (where App.config
# points) it first starts a local PostgreSQL there, keeping its data in .pgdata/.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! pg_isready -q -h 127.0.0.1 -p 5432; then
    bash scripts/postgres.sh "$PWD/.pgdata" 5432
fi
dotnet build src/Brarovo.Card.Server.csproj -v q -nologo
exec mono src/bin/Debug/net48/Brarovo.Card.Server.exe
