#!/usr/bin/env bash
# Back end replacement (stand-in for the servers of the video-rental service that cannot be had): builds it, makes and trusts its
# certificate, maps www.msftncsi.com to 127.0.0.1, starts it in the background, waits for ports 80, 443 and 8443. Run as root.
# Usage: start.sh [--reset]   (--reset: the working data starts again from the shipped data.json)
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
export MELNODEX_BACKEND_STATE=${MELNODEX_BACKEND_STATE:-/tmp/melnodex-backend}
S=$MELNODEX_BACKEND_STATE
export MELNODEX_BACKEND_DATA=${MELNODEX_BACKEND_DATA:-$S/data.json}
TRUSTED=/usr/local/share/ca-certificates/melnodex-backend-ca.crt
mkdir -p "$S"
running() { [ -f "$S/backend.pid" ] && kill -0 "$(cat "$S/backend.pid")" 2>/dev/null; }
answers() {  # every port gives some HTTP status
    for url in http://127.0.0.1/ncsi.txt https://localhost/ https://localhost:8443/; do
        [ "$(curl -s -o /dev/null -m 3 --cacert "$S/ca.crt" -w '%{http_code}' "$url" || true)" != 000 ] || return 1
    done
}

if [ "${1:-}" = --reset ]; then "$HERE/stop.sh"; rm -f "$MELNODEX_BACKEND_DATA"; fi
if running && answers; then echo "back end replacement already running (pid $(cat "$S/backend.pid"))"; exit 0; fi
"$HERE/stop.sh" >/dev/null
dotnet build "$HERE/Backend.csproj" -c Release -o "$S/build" --nologo -v quiet -clp:ErrorsOnly >"$S/build.log" 2>&1 \
    || { cat "$S/build.log"; echo "build failed"; exit 1; }

# A CA of its own signs the certificate of localhost; the CA goes to the system store (curl, .NET).
if ! openssl x509 -checkend 86400 -noout -in "$S/localhost.crt" >/dev/null 2>&1; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=MelnoDex back end replacement CA" -keyout "$S/ca.key" -out "$S/ca.crt" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$S/localhost.key" -out "$S/localhost.csr" 2>/dev/null
    printf 'basicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\nsubjectAltName=DNS:localhost,IP:127.0.0.1\n' >"$S/localhost.ext"
    openssl x509 -req -in "$S/localhost.csr" -CA "$S/ca.crt" -CAkey "$S/ca.key" -CAcreateserial -days 3650 -extfile "$S/localhost.ext" -out "$S/localhost.crt" 2>/dev/null
fi
cmp -s "$S/ca.crt" "$TRUSTED" || { cp "$S/ca.crt" "$TRUSTED" && update-ca-certificates >/dev/null 2>&1; } || { echo "could not trust the certificate"; exit 1; }
grep -qE '^127\.0\.0\.1[[:space:]].*\bwww\.msftncsi\.com\b' /etc/hosts || echo "127.0.0.1 www.msftncsi.com" >>/etc/hosts

nohup dotnet "$S/build/MelnoDex.Backend.dll" >"$S/backend.log" 2>&1 </dev/null &
echo $! >"$S/backend.pid"
for _ in $(seq 1 60); do
    if answers; then
        curl -s -m 3 -o /dev/null https://localhost/clientaccesspolicy.xml || { echo "the certificate is not trusted by the system store"; exit 1; }
        echo "back end replacement running (pid $(cat "$S/backend.pid"), log $S/backend.log, data $MELNODEX_BACKEND_DATA)"
        exit 0
    fi
    running || break
    sleep 0.5
done
echo "back end replacement does not answer on 80, 443 and 8443; log $S/backend.log:"; tail -n 20 "$S/backend.log"
"$HERE/stop.sh"
exit 1
