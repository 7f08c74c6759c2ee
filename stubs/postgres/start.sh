#!/bin/bash
# Starts PostgreSQL, which stands in for the Oracle auth database that CSP's JALTATOR_AUTH_Connection
# names: a fresh cluster in .run/postgres on 127.0.0.1:5433 with database jaltator_auth, user csp/csp,
# the schema of stubs/postgres/schema.sql and the role rows a run signs in with (app code CSP):
# staff 10001 with a current role, staff 10002 with one whose dates have passed.
# A cluster this script started before is stopped first.
# Usage: stubs/postgres/start.sh   (the server keeps running; stop it with
#        runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D .run/postgres/data stop)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
RUN=$REPO/.run/postgres
BIN=/usr/lib/postgresql/15/bin
PG="runuser -u postgres --"

if [ -f "$RUN/data/postmaster.pid" ]; then
    $PG $BIN/pg_ctl -D "$RUN/data" -m fast -w stop > /dev/null 2>&1 || true
fi
rm -rf "$RUN"
mkdir -p "$RUN"
chown postgres: "$RUN"

$PG $BIN/initdb -D "$RUN/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 > "$RUN/initdb.log" 2>&1 \
    || { cat "$RUN/initdb.log"; exit 1; }
$PG $BIN/pg_ctl -D "$RUN/data" -l "$RUN/postgres.log" -w \
    -o "-p 5433 -k $RUN -c listen_addresses=127.0.0.1" start > /dev/null \
    || { cat "$RUN/postgres.log"; exit 1; }
head -1 "$RUN/data/postmaster.pid" >> "$REPO/.run/csp.pids"

PSQL="$PG $BIN/psql -h $RUN -p 5433 -v ON_ERROR_STOP=1 -q"
$PSQL -U postgres -d postgres <<SQL
CREATE ROLE csp LOGIN PASSWORD 'csp';
CREATE DATABASE jaltator_auth OWNER csp;
SQL
$PSQL -U csp -d jaltator_auth -f "$HERE/schema.sql"
$PSQL -U csp -d jaltator_auth <<SQL
INSERT INTO JALTATOR_AUTH_USER_ROLE_ROWS (STAFF_ID, APP_CODE, ROLE_CODE, FROM_DATE, TO_DATE) VALUES
    ('10001', 'CSP', 'ADMIN', LOCALTIMESTAMP - INTERVAL '1 year', LOCALTIMESTAMP + INTERVAL '10 years'),
    ('10002', 'CSP', 'AGENT', LOCALTIMESTAMP - INTERVAL '2 years', LOCALTIMESTAMP - INTERVAL '1 year');
SQL
echo "PostgreSQL on 127.0.0.1:5433, database jaltator_auth ready"
