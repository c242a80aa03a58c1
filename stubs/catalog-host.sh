#!/usr/bin/env bash
# Stand-in for the catalog host (the HTTPS server behind --domain), not the real one. It makes a self-signed
# certificate for localhost, packs each zip that the catalogs in stubs/catalog name (<Name>-<version>.zip holds
# the placeholder <Name>.dll) and serves them beside the catalogs with Debian's `openssl s_server -WWW`.
# Usage: bash stubs/catalog-host.sh [port]   (8443 by default; the catalogs' URIs are rewritten to the port)
set -euo pipefail
port=${1:-8443}
here=$(cd "$(dirname "$0")" && pwd)
out="$here/.host"
rm -rf "$out" && mkdir -p "$out/www"
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
  -keyout "$out/key.pem" -out "$out/cert.pem" 2>/dev/null
for zip in $(grep -oh '[^/"]*\.zip' "$here"/catalog/*.json | sort -u); do
  (cd "$here/catalog" && zip -q "$out/www/$zip" "${zip%-*}.dll")
done
for json in "$here"/catalog/*.json; do sed "s#localhost:8443#localhost:$port#g" "$json" > "$out/www/$(basename "$json")"; done
echo "Serving https://localhost:$port/ from $out/www; trust it with SSL_CERT_FILE=$out/cert.pem. Ctrl+C stops it."
cd "$out/www" && exec openssl s_server -WWW -quiet -accept "$port" -cert "$out/cert.pem" -key "$out/key.pem"
