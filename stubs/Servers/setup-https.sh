#!/usr/bin/env bash
# Makes a self-signed certificate for localhost, places it where Mono's HttpListener looks for the
# certificate of each https port given (default 5443, the RK7 XML-interface stand-in's), and trusts it
# for this user with cert-sync, so that the DLL's https client accepts it. Installs openssl and Mono when missing.
set -euo pipefail
ports=("${@:-5443}")
if ! command -v openssl >/dev/null || ! command -v cert-sync >/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q openssl mono-complete
fi
dir="$HOME/.config/.mono/httplistener"
mkdir -p "$dir"
if [ ! -f "$dir/localhost.pem" ]; then
  # Mono's TLS refuses a key whose PVK form pads a number with a zero byte (about one key in seventy): make another.
  until openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
      -keyout "$dir/localhost.key" -out "$dir/localhost.pem" 2>/dev/null &&
    openssl rsa -in "$dir/localhost.key" -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER |
    awk -F' l=' '{split($2, a, " ")} NR == 5 && a[1] < 256 || NR > 5 && a[1] < 128 {bad = 1} END {exit bad}'; do :; done
  cert-sync --user "$dir/localhost.pem"
fi
for port in "${ports[@]}"; do
  openssl x509 -in "$dir/localhost.pem" -outform DER -out "$dir/$port.cer"
  openssl rsa -in "$dir/localhost.key" -outform PVK -pvk-none -out "$dir/$port.pvk" 2>/dev/null
done
