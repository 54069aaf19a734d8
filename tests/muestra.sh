#!/usr/bin/env bash
# Loads a fresh database BD (default lanbetro) from db/ with the sample rows of tests/datos/muestra.sql,
# and makes the test certificates in FOLDER/C:/temp/certificados (FOLDER: the service's working
# folder, default run/servicio). Drops BD first. Usage: tests/muestra.sh [BD] [FOLDER]
set -euo pipefail
cd "$(dirname "$0")/.."
BD=${1:-lanbetro}; DIR=${2:-run/servicio}
mariadb -e "drop database if exists \`$BD\`; create database \`$BD\`"
cat db/schema.sql db/procedures.sql tests/datos/muestra.sql | mariadb "$BD"
bash tests/certificados.sh "$DIR/C:/temp/certificados"
