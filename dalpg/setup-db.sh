#!/usr/bin/env bash
# Starts the local PostgreSQL server (installing it where missing) and makes the gardetro
# database from schema.sql, dropping an older one. Run as root or as a user with sudo.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! command -v pg_lsclusters >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
pg_lsclusters -h | grep -q online || service postgresql start
psql_pg() { su postgres -c "psql -v ON_ERROR_STOP=1 -q $*"; }
psql_pg "-c \"DROP DATABASE IF EXISTS gardetro WITH (FORCE)\""
psql_pg "-c \"DROP ROLE IF EXISTS gardetro\""
psql_pg "-c \"CREATE ROLE gardetro LOGIN PASSWORD 'gardetro'\""
psql_pg "-c \"CREATE DATABASE gardetro OWNER gardetro\""
PGPASSWORD=gardetro psql -v ON_ERROR_STOP=1 -q -h localhost -U gardetro -d gardetro -f "$here/schema.sql"
echo "database gardetro ready"
