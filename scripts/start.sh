#!/usr/bin/env bash
# Builds the site and its stand-ins, then starts the SQL Server stand-in, the reCAPTCHA and SMS
# gateway stand-in, fastcgi-mono-server4 serving src/VelviRa and nginx in front of it, all on
# 127.0.0.1, and prints the site's address.
# FRESH=1 starts on a new database file. scripts/stop.sh stops them.
set -e
cd "$(dirname "$0")/.."
ROOT="$PWD"
RUN="$ROOT/.run"
bash scripts/stop.sh
mkdir -p "$RUN"
dotnet build src/VelviRa/VelviRa.csproj -nologo -v q > "$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o "$RUN/SqlServer" > "$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }
dotnet build stubs/WebServices/WebServices.csproj -nologo -v q -o "$RUN/WebServices" > "$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }
SECRET=$(sed -n 's/.*key="reCaptchaSecretKey" value="\([^"]*\)".*/\1/p' src/VelviRa/Web.config)
[ "$FRESH" = "1" ] && rm -f "$RUN/velvira.db"

cd "$RUN"
nohup dotnet SqlServer/SqlServer.dll 14330 "$RUN/velvira.db" "$ROOT/db/VelviRa.sql" > sqlserver.log 2>&1 &
echo $! > sqlserver.pid
nohup dotnet WebServices/WebServices.dll 8095 "$SECRET" > webservices.log 2>&1 &
echo $! > webservices.pid
nohup fastcgi-mono-server4 /applications=/:"$ROOT/src/VelviRa" /socket=tcp:127.0.0.1:9010 > fastcgi.log 2>&1 &
echo $! > fastcgi.pid
nohup nginx -p "$RUN" -c "$ROOT/conf/nginx.conf" > nginx.log 2>&1 &

for i in $(seq 1 120); do
    if curl -s -o /dev/null -m 60 http://127.0.0.1:8080/Default.aspx; then
        echo "VelviRa is at http://127.0.0.1:8080/Default.aspx"
        exit 0
    fi
    sleep 1
done
echo "the site did not answer; see $RUN/*.log" >&2
exit 1
