#!/usr/bin/env bash
# Turns <root>/versions/2.0.0.0 made by prepare-layout.sh into the update package that the
# job-service stand-in serves (<root>/updates/2.0.0.0.zip), signs it with a new self-signed
# certificate whose subject holds the spooler's default required names, and writes the
# UpdateSpooler command for it to <root>/update-command.json.
# Usage: make-update-package.sh <root>
set -euo pipefail
root=$(realpath "$1"); new=$root/versions/2.0.0.0; out=$root/updates
mkdir -p "$out"
(cd "$new" && zip -qr "$out/2.0.0.0.zip" .)
rm -rf "$new"
openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 7 -subj "/CN=Northwind Traders Ltd./C=CZ" \
  -keyout "$out/key.pem" -out "$out/certificate.pem" 2>/dev/null
signature=$(openssl dgst -sha256 -sign "$out/key.pem" "$out/2.0.0.0.zip" | base64 -w0)
certificate=$(openssl x509 -in "$out/certificate.pem" -outform DER | base64 -w0)
printf '{"version":"2.0.0.0","executable":"SpoolerUpdater.Host","packageSignature":"%s","signatureValidationCertificate":"%s"}\n' \
  "$signature" "$certificate" > "$root/update-command.json"
