#!/usr/bin/env bash
# Test certificates for the EET stand-in, made with openssl in folder $1 (password "eet"):
#   ca.crt              the test CA; trusted for Mono by: XDG_CONFIG_HOME=$1/config cert-sync --user $1/ca.crt
#   tls.p12             the service's TLS certificate (localhost, pg.eet.cz)
#   sign.p12            the service's signing certificate
#   taxpayer.p12        the taxpayer's certificate, CN = DIČ ($2, default CZ00000019)
#   rogue-sign.p12      a signing certificate from a CA that nobody trusts
#   tls-ec, tls-rogue, tls-expired (.crt/.key)   TLS certificates for localhost: ECDSA P-256; from the untrusted
#                       CA; expired
# PKCS#12 with 3DES/SHA-1, which Mono can read the private key of.
set -euo pipefail
mkdir -p "$1" && cd "$1"
ca() { openssl req -x509 -newkey rsa:2048 -nodes -keyout "$1.key" -out "$1.crt" -days 30 -subj "/CN=Test $1 CA" 2>/dev/null; }
issue() { # ca name subject [extension] [key] [days]
  openssl req -newkey ${5:-rsa:2048} -nodes -keyout "$2.key" -out "$2.csr" -subj "$3" 2>/dev/null
  printf 'basicConstraints=CA:FALSE\n%s\n' "${4:-}" > "$2.ext"
  openssl x509 -req -in "$2.csr" -CA "$1.crt" -CAkey "$1.key" -CAcreateserial -days ${6:-30} -out "$2.crt" -extfile "$2.ext" 2>/dev/null
  openssl pkcs12 -export -in "$2.crt" -inkey "$2.key" -out "$2.p12" -passout pass:eet -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
}
ca ca
ca rogue
issue ca tls /CN=localhost subjectAltName=DNS:localhost,DNS:pg.eet.cz
issue ca sign "/CN=EET service"
issue rogue rogue-sign "/CN=EET service"
issue ca taxpayer "/CN=${2:-CZ00000019}"
issue ca tls-ec /CN=localhost subjectAltName=DNS:localhost "ec -pkeyopt ec_paramgen_curve:P-256"
issue rogue tls-rogue /CN=localhost subjectAltName=DNS:localhost
issue ca tls-expired /CN=localhost subjectAltName=DNS:localhost rsa:2048 -1
XDG_CONFIG_HOME="$PWD/config" cert-sync --quiet --user ca.crt
