#!/usr/bin/env bash
# Starts the LanbeTro service the way its host would: mono-service (Mono's host for ServiceBase, in
# place of the service control manager) runs LanbeTro.exe in the foreground, in the working folder
# run/servicio, where the program's C:\ConfigFE and C:\temp resolve. First starts what the service
# needs (scripts/servicios.sh) and sets its registry values ServidorSQL and BaseDatos.
# Usage: scripts/iniciar.sh [BD]   (stop with Ctrl+C)
set -euo pipefail
cd "$(dirname "$0")/.."
BD=${1:-lanbetro}
bash scripts/servicios.sh "$BD"
dotnet build -nologo -v q src/LanbeTro.csproj -o run/bin/LanbeTro >/dev/null
mkdir -p run/servicio/C:/ConfigFE run/servicio/C:/temp/xml run/servicio/C:/temp/pdf run/servicio/C:/temp/bitacora
cp src/ConfigFE/* run/servicio/C:/ConfigFE/
csharp -r:run/bin/LanbeTro/LanbeTro.exe -e "LanbeTro.InstallerLanbeTro.Escribir(\"ServidorSQL\", \"127.0.0.1,14333\"); LanbeTro.InstallerLanbeTro.Escribir(\"BaseDatos\", \"$BD\");" >/dev/null
cd run/servicio
MONO_IOMAP=all exec mono-service --no-daemon -l:../lanbetro.lock ../bin/LanbeTro/LanbeTro.exe
