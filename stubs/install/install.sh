#!/bin/bash
# Stand-in for the product's installer: lays down, for a try, the settings and data that the
# installer would, beside the built programs. Run it after the build, from anywhere.
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)

# Remoting Host: its settings folder is its own folder
host="$top/003_SelraNixMLRemoting/bin/Debug"
cp "$here/Rules.xml" "$host/"
echo "installed: configuration service rules in $host"
