#!/usr/bin/env bash
# Starts, on 127.0.0.1, what LanbeTro talks to: MariaDB (with the database BD, loaded from db/ when
# it is missing), the SQL Server stand-in (port 14333), the stand-in of the corporate web service and
# the stamping providers (port 8090, state in run/proveedores) and an SMTP server (port 2525, mailbox
# in run/correo). Installs Debian's packages when missing. Usage: scripts/servicios.sh [BD]
set -euo pipefail
cd "$(dirname "$0")/.."
BD=${1:-lanbetro}
if ! command -v mono-service >/dev/null || ! command -v mariadb >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq && apt-get install -y -qq mono-complete libgdiplus mariadb-server python3-aiosmtpd >/dev/null
fi
escucha() { (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
espera() { for _ in $(seq 60); do escucha "$1" && return 0; sleep 1; done; echo "no responde el puerto $1" >&2; return 1; }
mkdir -p run/correo/tmp run/correo/new run/correo/cur run/bin
mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
if ! mariadb -e "use \`$BD\`" 2>/dev/null; then
  mariadb -e "create database \`$BD\`"
  mariadb "$BD" < db/schema.sql && mariadb "$BD" < db/procedures.sql
fi
if ! escucha 14333; then
  dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj -o run/bin/SqlServer >/dev/null
  nohup dotnet run/bin/SqlServer/SqlServer.dll 14333 >run/sqlserver.log 2>&1 &
  espera 14333
fi
if ! escucha 8090; then
  dotnet build -nologo -v q stubs/Proveedores/Proveedores.csproj -o run/bin/Proveedores >/dev/null
  nohup dotnet run/bin/Proveedores/Proveedores.dll 8090 run/proveedores src/ConfigFE >run/proveedores.log 2>&1 &
  espera 8090
fi
if ! escucha 2525; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox run/correo >run/smtp.log 2>&1 &
  espera 2525
fi
