#!/usr/bin/env bash
# File-host stand-in: nginx from Debian serves generated sample releases on 127.0.0.1.
#   host.sh start        build the game stand-in and the sites, start nginx (serving release1)
#   host.sh serve NAME   switch http://127.0.0.1:$FILE_HOST_PORT/served/ to release1, release2,
#                        release2-nopacks, maintenance or broken
#   host.sh stop
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=$here/run
export FILE_HOST_PORT=${FILE_HOST_PORT:-8089}
case "${1:-}" in
start)
    "$0" stop
    mkdir -p "$run"
    dotnet build "$here/../game" -c Release -o "$run/game" -nologo -v q >/dev/null
    python3 "$here/make-host.py" "$run/game/Dofus.exe" "$here/www"
    sed -e "s|@RUN@|$run|g" -e "s|@WWW@|$here/www|g" -e "s|@PORT@|$FILE_HOST_PORT|g" "$here/nginx.conf" > "$run/nginx.conf"
    nginx -c "$run/nginx.conf" -p "$run" ;;
serve)
    [ -d "$here/www/${2:-}" ] || { echo "no site ${2:-}" >&2; exit 1; }
    ln -sfn "$2" "$here/www/served" ;;
stop)
    if [ -f "$run/nginx.pid" ]; then nginx -c "$run/nginx.conf" -p "$run" -s stop; sleep 0.5; fi ;;
*)
    sed -n '2,6p' "$0"; exit 2 ;;
esac
