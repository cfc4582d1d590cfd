#!/usr/bin/env bash
# Starts the launcher the way its user does, against the stand-ins in stubs/: the file host on
# 127.0.0.1 (started if it is not running), the Discord IPC listener, and Xvfb when there is no display.
# The launcher runs from run/launcher/, its build output with LinkHost pointed at the file host.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$root/run
port=${FILE_HOST_PORT:-8089}
mkdir -p "$run/launcher" "$run/xdg" "$run/appdata"
dotnet build "$root/src" -c Release -nologo -v q >/dev/null
cp -r "$root/src/bin/Release/net48/." "$run/launcher/"
sed -i -e "s|https://files.launcher-host.example/images|http://127.0.0.1:$port/served/images|" \
    -e "s|https://files.launcher-host.example/|http://127.0.0.1:$port/served/|" "$run/launcher/Pelvatra Retro.exe.config"

curl -s -o /dev/null "http://127.0.0.1:$port/" || "$root/stubs/file-host/host.sh" start
export XDG_RUNTIME_DIR=$run/xdg
# Only the Discord stand-in that the last start left is ended (its id is in run/discord.pid).
pid=$(cat "$run/discord.pid" 2>/dev/null || true)
if [ -n "$pid" ] && grep -qs "discord-ipc.py" "/proc/$pid/cmdline"; then kill "$pid"; fi
python3 "$root/stubs/discord/discord-ipc.py" "$run/discord.log" &
echo $! > "$run/discord.pid"
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    pgrep -f "Xvfb :99" >/dev/null || { Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 & sleep 1; }
fi
sleep 0.5
cd "$run/launcher"
MONO_IOMAP=all AppData=$run/appdata exec mono "Pelvatra Retro.exe"
