#!/usr/bin/env bash
# Instala lo que falta, compila, prepara la base de datos y sirve el sitio en http://127.0.0.1:8080/Login.aspx
# hasta que se detenga. Con BD_NUEVA=1 borra y vuelve a crear la base de datos (lo usa test.sh).
set -euo pipefail
cd "$(dirname "$0")"
raiz=$PWD

faltan=""
command -v mono >/dev/null || faltan="$faltan mono-complete"
command -v fastcgi-mono-server4 >/dev/null || faltan="$faltan mono-fastcgi-server4"
command -v nginx >/dev/null || faltan="$faltan nginx-light"
command -v mariadbd >/dev/null || faltan="$faltan mariadb-server"
if [ -n "$faltan" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $faltan
fi

dotnet build src/HelpDesck.csproj
[ -d src/node_modules/chart.js ] || (cd src && npm ci)

mariadb-admin ping >/dev/null 2>&1 || service mariadb start
if [ -n "${BD_NUEVA:-}" ]; then
    mariadb -e "DROP DATABASE IF EXISTS calnenor_helpdesk"
fi
if ! mariadb -e "USE calnenor_helpdesk" 2>/dev/null; then
    mariadb -e "CREATE DATABASE calnenor_helpdesk CHARACTER SET utf8mb4;
        CREATE USER IF NOT EXISTS 'calnenor_user'@'localhost' IDENTIFIED BY 'YOUR_DB_PASSWORD';
        GRANT ALL ON calnenor_helpdesk.* TO 'calnenor_user'@'localhost';"
    mariadb calnenor_helpdesk < db/schema.sql
fi

fastcgi-mono-server4 /applications=/:"$raiz/src" /socket=tcp:127.0.0.1:9000 &
fcgi=$!
nginx -p "$raiz" -c nginx.conf &
web=$!
trap 'kill $fcgi $web 2>/dev/null' EXIT
trap 'exit' INT TERM
echo "HelpDesk en http://127.0.0.1:8080/Login.aspx"
wait -n
