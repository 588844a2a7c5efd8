#!/bin/bash
# Stand-in for the product's installer: lays down, for a try, the settings and data that the
# installer would, beside the built programs. Run it after the build, from anywhere.
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)

# Remoting Host: its settings folder is its own folder
host="$top/003_SelraNixMLRemoting/bin/Debug"
cp "$here/Rules.xml" "$here/QSSSettings.xml" "$host/"
rm -f "$host/quarfilters.mdb"
sqlite3 "$host/quarfilters.mdb" < "$top/002_SelraNixMLQSSDALJetOleDbQuarFilt/quarfilterprops.sql"
echo "installed: configuration service rules, quarantine store settings and filter database in $host"

# DLETrans example host: ProductPath is its own folder
dle="$top/001_SelraNixMLDLETrans/ExampleHost/bin/Debug"
cp "$here/registrykey.ini" "$dle/"
for id in QAS ENG; do
	mkdir -p "$dle/DLE/$id/outgoing"
	for n in 1 2; do echo "message $n" > "$dle/DLE/$id/outgoing/$id-$n.eml"; done
done
echo "installed: registrykey.ini and the DLE folders in $dle"
