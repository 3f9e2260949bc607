#!/usr/bin/env bash
# Stand-in for the patch server, the website's changelog and the status service: serves a copy of
# stubs/web on 127.0.0.1 (port GALSATIX_STUB_PORT, default 8765) with Python's http.server, after
# zipping each folder under launcher/<version>/ and patches/ into a zip of the same name. Runs the
# given command with GALSATIX_PATCH_SERVER and GALSATIX_NEWS_URL pointing at it, then stops it.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
port="${GALSATIX_STUB_PORT:-8765}"
root="$(mktemp -d)"
cp -r "$stubs/web/." "$root"
for dir in "$root"/launcher/*/*/ "$root"/patches/*/; do
    (cd "$dir" && python3 -m zipfile -c "${dir%/}.zip" *)
    rm -r "$dir"
done

python3 -m http.server "$port" --bind 127.0.0.1 --directory "$root" >/dev/null 2>&1 &
server=$!
trap 'kill "$server"; rm -rf "$root"' EXIT

export GALSATIX_PATCH_SERVER="http://127.0.0.1:$port"
export GALSATIX_NEWS_URL="$GALSATIX_PATCH_SERVER/changelog.md"
for _ in $(seq 50); do
    python3 -c "import urllib.request; urllib.request.urlopen('$GALSATIX_PATCH_SERVER/')" 2>/dev/null && break
    sleep 0.2
done

"$@"
