#!/usr/bin/env bash
# Test certificates made like the SAT's, in FOLDER (default .): csd.cer (seal certificate, DER, with
# OU= and the issuer's RFC in the subject, serial = hex of the ASCII digits 30001000000200001234),
# csd.key (its key, encrypted PKCS#8 DER, password 12345678a) and cliente.pfx (client certificate of
# the corporate web service, same password).
set -euo pipefail
mkdir -p "${1:-.}" && cd "${1:-.}"
[ -f csd.key ] && exit 0
serie=$(printf '%s' 30001000000200001234 | od -An -tx1 | tr -d ' \n')
openssl req -x509 -newkey rsa:2048 -nodes -keyout csd.pem -out csd.crt -days 3650 -set_serial "0x$serie" \
  -subj "/CN=GASOLINERA DE PRUEBA SA DE CV/x500UniqueIdentifier=GPR010101AB1/OU=MATRIZ" 2>/dev/null
openssl x509 -in csd.crt -outform DER -out csd.cer
openssl pkcs8 -topk8 -v1 PBE-SHA1-3DES -in csd.pem -outform DER -out csd.key -passout pass:12345678a
openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -in csd.crt -inkey csd.pem -out cliente.pfx -passout pass:12345678a
rm -f csd.pem csd.crt
