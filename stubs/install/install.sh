#!/bin/bash
# Stand-in for the product's installer: lays down, for a try, the settings and data that the
# installer would, beside the built programs, and the installation itself under the folder it is
# given (default /opt/SelraNix) with the registry values that point at it. Run it after the
# build, from anywhere, as root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)
root=${1:-/opt/SelraNix}

# The suite (SelraNix) folder with the product (MailSecurity) folder in it
mkdir -p "$root/Data" "$root/WwwConf" "$root/MailSecurity/Data" "$root/MailSecurity/Logs" "$root/Framework/v4.0.30319/config"
cp "$here/asettings.xml" "$root/Data/"
cp "$here/msecml.config" "$root/MailSecurity/"
echo "$(date) msecmlhost started" > "$root/MailSecurity/Logs/msecmlhost.log"
ln -sf /etc/mono/4.5/machine.config "$root/Framework/v4.0.30319/config/machine.config"
# The web front end in local mode, its IIS mode settings kept aside, the RSS feeds' application
mkdir -p "$root/MailSecurity/WwwRss" "$root/MiddleLayer" "$root/MailSecurity/MiddleLayer"
cp "$top/WwwConf/web.config" "$root/WwwConf/web.config"
cp "$here/web.config.iis" "$root/WwwConf/web.config.iis"
rm -f "$root/WwwConf/web.config.cassini"
cp "$here/WwwRss.web.config" "$root/MailSecurity/WwwRss/web.config"
# The services' settings with their debug log listeners, and the service states
cp "$here/Attendant.exe.config" "$root/SelraNix.Autoupdater.service.exe.config"
cp "$here/Attendant.exe.config" "$root/MiddleLayer/SelraNix.ML.SVC.Attendant.exe.config"
cp "$here/Attendant.exe.config" "$root/MailSecurity/MiddleLayer/SelraNix.ML.SVC.Attendant.exe.config"
cp "$here/services.xml" "$root/services.xml"
# The directory: IIS metabase, domain, this machine's accounts
sed -e "s|@ROOT@|$root|g" -e "s|@MACHINE@|$(hostname)|g" "$here/directory.xml" > "$root/directory.xml"
# The product folder ends in a backslash, as a Windows installer writes it and as its COM servers
# are registered
csharp -e '
var ms = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\MailSecurity");
foreach (var name in new[] { "path", "Path" }) ms.SetValue(name, @"'"$root"'/MailSecurity\");
ms.SetValue("WebSiteNum", 1); ms.SetValue("VirtualDir", "MailSecurity"); ms.SetValue("RssVirtualDir", "MailSecurityRss");
ms.SetValue("WebAddress", "http://mail.localhost:8080/MailSecurity"); ms.SetValue("RssWebAddress", "http://mail.localhost:8080/MailSecurityRss");
var sn = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SelraNix");
foreach (var name in new[] { "path", "Path" }) sn.SetValue(name, "'"$root"'/");
var nf = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework");
nf.SetValue("InstallRoot", "'"$root"'/Framework/");
ms.CreateSubKey("Config").SetValue("Debug", 0); sn.CreateSubKey("Config").SetValue("Debug", 0);
sn.CreateSubKey(@"WwwConf\Config").SetValue("Debug", 1);
nf.CreateSubKey(@"policy\v4.0").SetValue("30319", "30319-30319");
var dle = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"CLSID\{6A1D3F2E-0B7C-4E55-9C1A-3D2F60E1A001}");
dle.SetValue("", "DLEManage Class"); dle.CreateSubKey("ProgID").SetValue("", "DLELib.DLEManage");
dle.CreateSubKey("InprocServer32").SetValue("", @"'"$root"'/MailSecurity\DLELib.dll");
var jet = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"CLSID\{6A1D3F2E-0B7C-4E55-9C1A-3D2F60E1A002}");
jet.SetValue("", "JetMan Class"); jet.CreateSubKey("ProgID").SetValue("", "LANDETRO.Common.JetMaintenance.JetMan");
jet.CreateSubKey("InprocServer32").SetValue("", @"'"$root"'/MailSecurity\JetMaintenance.dll");
'
# Two entries in the event log as Mono keeps it (MONO_EVENTLOG_TYPE=local)
MONO_EVENTLOG_TYPE=local csharp -e '
System.Diagnostics.EventLog.WriteEntry("MailSecurity", "MailSecurity installed in '"$root"'", System.Diagnostics.EventLogEntryType.Information, 4100);
System.Diagnostics.EventLog.WriteEntry("MailSecurity", "Quarantine store: database compacted", System.Diagnostics.EventLogEntryType.Warning, 4102);
'
echo "installed: $root and its registry values"

# Remoting Host: its settings folder is its own folder
host="$top/SelraNix.ML.Remoting/bin/Debug"
cp "$here/Rules.xml" "$here/QSSSettings.xml" "$host/"
rm -f "$host/quarfilters.mdb"
sqlite3 "$host/quarfilters.mdb" < "$top/SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters/quarfilterprops.sql"
echo "installed: configuration service rules, quarantine store settings and filter database in $host"

# DLETrans example host: ProductPath is its own folder
dle="$top/SelraNix.ML.DLETrans/ExampleHost/bin/Debug"
cp "$here/registrykey.ini" "$dle/"
for id in QAS ENG; do
	mkdir -p "$dle/DLE/$id/outgoing"
	for n in 1 2; do echo "message $n" > "$dle/DLE/$id/outgoing/$id-$n.eml"; done
done
echo "installed: registrykey.ini and the DLE folders in $dle"
