#!/usr/bin/env bash
# Part of the upload server stand-in (see README.md, "Stand-ins"): makes its HTTPS certificate once
# (2048-bit RSA, CN and subjectAltName localhost), has this machine trust it (the system store and
# Mono's), and installs it for Mono's HttpListener for each port given:
#   bash stubs/UploadServer/setup-certificate.sh [port ...]
# Running it again changes nothing that is already in place. Trusting it needs root.
set -euo pipefail

dir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/httplistener"
trusted=/usr/local/share/ca-certificates/upload-server-localhost.crt
mkdir -p "$dir"

if [ ! -s "$dir/localhost.cer" ] || [ ! -s "$dir/localhost.pvk" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost" -keyout "$dir/localhost.key" -out "$dir/localhost.cer" 2>/dev/null
    openssl rsa -in "$dir/localhost.key" -outform PVK -pvk-none -out "$dir/localhost.pvk" 2>/dev/null
fi

if ! cmp -s "$dir/localhost.cer" "$trusted"; then
    cp "$dir/localhost.cer" "$trusted"
    update-ca-certificates >/dev/null
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi

for port in "$@"; do
    cp "$dir/localhost.cer" "$dir/$port.cer"
    cp "$dir/localhost.pvk" "$dir/$port.pvk"
done
