#!/usr/bin/env bash
# Stand-in for the maker's update site, which can't be had: publishes Cut Planner at a higher
# version, packs it, writes the manifest with the package's SHA-256 and serves the folder on
# 127.0.0.1. Point the program at it with PKUTILS_UPDATE_SITE=http://127.0.0.1:PORT/
#
#   stubs/update-site/serve.sh [VERSION] [PORT]     (defaults: 9.9.0 and 8765)
set -euo pipefail
version="${1:-9.9.0}"
port="${2:-8765}"
here="$(cd "$(dirname "$0")" && pwd)"
root="$here/www"
product="cut-planner"
package="$product-$version.zip"

rm -rf "$root" "$here/publish"
mkdir -p "$root/$product"
dotnet publish "$here/../../CutPlanner.App/CutPlanner.App.csproj" -c Release \
  -p:Version="$version" -o "$here/publish" >/dev/null
# Python's zip keeps the executable bit of the program's file.
python3 -c 'import shutil, sys; shutil.make_archive(sys.argv[1], "zip", sys.argv[2])' \
  "$root/$product/${package%.zip}" "$here/publish"
sha256="$(sha256sum "$root/$product/$package" | cut -d' ' -f1)"
cat > "$root/$product/manifest.json" <<JSON
{ "version": "$version", "package": "$package", "sha256": "$sha256", "executable": "CutPlanner" }
JSON

echo "Serving $product $version on http://127.0.0.1:$port/"
echo "Start the program with PKUTILS_UPDATE_SITE=http://127.0.0.1:$port/"
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$root"
