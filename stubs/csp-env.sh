# Starts what CSP needs on this machine, each in the background unless its port already answers:
# MariaDB (for SQL Server), PostgreSQL (for Oracle), an SMTP server that prints what it receives,
# the reservation system's stand-in, and CSP itself behind nginx + fastcgi-mono-server4 (on 8080,
# and on 8082 with ADActive=false). Sourced by run-csp.sh and tests/run after `dotnet build`.
# The ids of the processes it starts go to .run/csp.pids, for tests/run to stop them.
REPO=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=$REPO/.run
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
keep() { echo $! >> "$RUN/csp.pids"; }
mkdir -p "$RUN/csp-noad" /tmp/csp/logs /tmp/csp/temp /tmp/csp/msg /tmp/csp/attachments
cp "$REPO/stubs/AccountManagement/directory.txt" /tmp/csp/directory.txt
up 3307 || bash "$REPO/stubs/mariadb/start.sh"
up 5433 || bash "$REPO/stubs/postgres/start.sh"
up 2525 || { python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$RUN/smtp.log" 2>&1 & keep; }
up 8081 || { mono "$REPO/stubs/reservation/bin/Debug/net48/reservation.exe" "$REPO/stubs/reservation/bookings.json" > "$RUN/reservation.log" 2>&1 & keep; }
ln -sfn "$REPO/src/CSP/bin" "$RUN/csp-noad/bin"
ln -sfn "$REPO/src/CSP/Views" "$RUN/csp-noad/Views"
ln -sf "$REPO/src/CSP/Global.asax" "$RUN/csp-noad/Global.asax"
sed 's/key="ADActive" value="true"/key="ADActive" value="false"/' "$REPO/src/CSP/Web.config" > "$RUN/csp-noad/Web.config"
up 9000 || { (cd "$REPO/src/CSP" && exec fastcgi-mono-server4 /applications=/:"$REPO/src/CSP" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1) & keep; }
up 9001 || { (cd "$RUN/csp-noad" && exec fastcgi-mono-server4 /applications=/:"$RUN/csp-noad" /socket=tcp:127.0.0.1:9001 > "$RUN/fastcgi-noad.log" 2>&1) & keep; }
sed "s#RUN#$RUN#g; s#APP#$REPO/src/CSP#g" "$REPO/stubs/nginx/nginx.conf" > "$RUN/nginx.conf"
up 8080 || { nginx -c "$RUN/nginx.conf" > /dev/null 2>&1 & keep; }
for port in 8080 8082 8081 2525 3307 5433; do
    for i in $(seq 120); do up $port && break; sleep 0.5; done
done
