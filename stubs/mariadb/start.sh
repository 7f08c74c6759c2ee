#!/bin/bash
# Starts MariaDB, which stands in for the SQL Server that CSP's CSPEntities connection string
# names: a fresh server in .run/mariadb on 127.0.0.1:3307 with database CSP, user csp/csp and the
# tables of src/CSP/schema.sql. A server this script started before is stopped first.
# Usage: stubs/mariadb/start.sh   (the server keeps running; stop it with kill $(cat .run/mariadb/mariadb.pid))
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
RUN=$REPO/.run/mariadb

if [ -f "$RUN/mariadb.pid" ]; then
    PID=$(cat "$RUN/mariadb.pid")
    if kill "$PID" 2>/dev/null; then
        for i in $(seq 1 100); do kill -0 "$PID" 2>/dev/null || break; sleep 0.2; done
    fi
fi
rm -rf "$RUN"
mkdir -p "$RUN"
sed "s|@RUN@|$RUN|g" "$HERE/my.cnf" > "$RUN/my.cnf"

mariadb-install-db --defaults-file="$RUN/my.cnf" --auth-root-authentication-method=normal --skip-test-db > "$RUN/install.log" 2>&1 \
    || { cat "$RUN/install.log"; exit 1; }
mariadbd --defaults-file="$RUN/my.cnf" < /dev/null > /dev/null 2>&1 &
PID=$!
echo $PID >> "$REPO/.run/csp.pids"

for i in $(seq 1 150); do
    mariadb-admin --defaults-file="$RUN/my.cnf" -u root ping > /dev/null 2>&1 && break
    if ! kill -0 $PID 2>/dev/null; then cat "$RUN/mariadb.log"; exit 1; fi
    sleep 0.2
done

mariadb --defaults-file="$RUN/my.cnf" -u root <<SQL
CREATE DATABASE CSP;
CREATE USER 'csp'@'127.0.0.1' IDENTIFIED BY 'csp';
GRANT ALL ON CSP.* TO 'csp'@'127.0.0.1';
SQL
mariadb --defaults-file="$RUN/my.cnf" -u root CSP < "$REPO/src/CSP/schema.sql"
echo "MariaDB on 127.0.0.1:3307 (pid $PID), database CSP ready"
