#!/usr/bin/env bash
# Builds the launcher and its tests, brings up the stand-ins that they use (file host, Discord IPC
# listener, and Xvfb when there is no display), runs the tests under Mono and ends with
# "N passed, N failed". Extra arguments go to xunit.console (e.g. -class DiscordTests).
set -uo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
out=$root/tests/results
rm -rf "$out" && mkdir -p "$out/xdg"
dotnet build "$root/tests" -c Release -nologo -v q >"$out/build.log" 2>&1 || { cat "$out/build.log"; echo "0 passed, 1 failed"; exit 1; }
"$root/stubs/file-host/host.sh" start || { echo "0 passed, 1 failed"; exit 1; }

export FILE_HOST_WWW=$root/stubs/file-host/www FILE_HOST_LOG=$root/stubs/file-host/run/access.log
export XDG_RUNTIME_DIR=$out/xdg DISCORD_STUB_LOG=$out/discord.log MONO_IOMAP=all
python3 "$root/stubs/discord/discord-ipc.py" "$DISCORD_STUB_LOG" &
discord=$!
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :97 -screen 0 1280x800x24 >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:97
    sleep 1
fi

# The runner runs from the tests' folder, in one application domain with their configuration, so
# that the launcher's folder and binding redirects are those of the tests.
bin=$root/tests/bin/Release/net48
runner=$(ls -d "$HOME"/.nuget/packages/xunit.runner.console/*/tools/net472 | tail -1)
cp "$runner"/xunit.console.exe "$runner"/xunit.runner.*.dll "$bin/"
cp "$bin/PelvatraRetro.Tests.dll.config" "$bin/xunit.console.exe.config"
# At exit Mono aborts the launchers' worker loops, whose catch blocks then wait on the network for
# good: once the results are written, the runner is ended.
timeout ${TEST_TIMEOUT:-600} mono "$bin/xunit.console.exe" "$bin/PelvatraRetro.Tests.dll" -noappdomain -parallel none -xml "$out/results.xml" "$@" \
    > >(grep -v -e "discord-ipc" -e "closed pipe" -e "X locale") 2>&1 &
runner=$!
while kill -0 $runner 2>/dev/null; do
    if grep -qs "</assemblies>" "$out/results.xml"; then sleep 3; kill $runner 2>/dev/null; break; fi
    sleep 1
done
wait $runner 2>/dev/null

kill $discord ${xvfb:-} 2>/dev/null
"$root/stubs/file-host/host.sh" stop
passed=$(grep -o 'passed="[0-9]*"' "$out/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$out/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
errors=$(grep -o 'errors="[0-9]*"' "$out/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, $(( ${failed:-1} + ${errors:-0} )) failed"
[ "${passed:-0}" -gt 0 ] && [ "${failed:-1}" -eq 0 ] && [ "${errors:-1}" -eq 0 ]
