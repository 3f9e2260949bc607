#!/usr/bin/env bash
# Stand-in for the launcher that starts the updater: a copy of /bin/sleep named GALSATIX.Launcher,
# beside an old updater file, in a new temporary folder. It starts that launcher, runs the updater
# with its process id, then lists the folder and the launcher processes that run from it.
set -euo pipefail
repo="$(cd "$(dirname "$0")/.." && pwd)"
launcher_dir="$(mktemp -d)"
cp /bin/sleep "$launcher_dir/GALSATIX.Launcher"
echo "Stand-in for the updater of the old launcher" > "$launcher_dir/GALSATIX.Launcher.Updater.dll"

"$launcher_dir/GALSATIX.Launcher" 600 &
launcher=$!
disown
echo "Stand-in launcher runs from $launcher_dir with process id $launcher"

dotnet build "$repo/src/GALSATIX.Launcher.Updater" -v quiet -nologo >/dev/null
(cd "$launcher_dir" && "$repo/src/GALSATIX.Launcher.Updater/bin/Debug/net10.0/GALSATIX.Launcher.Updater" "$launcher")

ls -lR "$launcher_dir"
echo "Launcher processes now running from $launcher_dir:"
pgrep -af "$launcher_dir/GALSATIX.Launcher"
