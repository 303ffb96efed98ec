#!/bin/bash
# Starts the service on http://127.0.0.1:8080/CCServiceMain.asmx and runs until stopped:
# MariaDB with schema.sql loaded, fastcgi-mono-server4 on 127.0.0.1:9000 and nginx in front of it.
# "bash run.sh test" starts it the same way, runs the tests against it and stops it.
set -e
cd "$(dirname "$0")"
service mariadb start
mysql -u root < schema.sql
dotnet build src -nologo -v q
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
FCGI=$!
nginx -p "$PWD/" -c nginx.conf -g "daemon off;" &
NGINX=$!
trap 'kill $FCGI $NGINX' EXIT
if [ "$1" = test ]
then
    for i in $(seq 60)
    do
        curl -sf -o /dev/null "http://127.0.0.1:8080/CCServiceMain.asmx?wsdl" && break
        sleep 1
    done
    dotnet test tests -nologo
else
    wait
fi
