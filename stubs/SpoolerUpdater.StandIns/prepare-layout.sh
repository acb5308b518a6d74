#!/usr/bin/env bash
# Prepares an installation for a trial of the updater with its stand-ins (see README):
# <root>/versions/1.0.0.70 (the running version, its configuration, job store and event-engine
# script), <root>/versions/2.0.0.0 (the new version with the updater built -p:StandIns=true) and
# <root>/versions/latest -> 1.0.0.70; then starts the old spooler and records its process id as the
# service manager stand-in expects. With no spooler publish folder given, the "spooler" is a
# listener on 127.0.0.1 (python3) that answers the health check and nothing else. The old
# configuration points the spooler at a job service on 127.0.0.1:15000 and accepts an update
# certificate that the system does not trust (the package signature is still checked).
# Usage: prepare-layout.sh <new folder> [spooler publish folder]
set -euo pipefail
root=$(realpath -m "$1"); spooler=${2:-}
repo=$(cd "$(dirname "$0")/../.." && pwd)
old=$root/versions/1.0.0.70; new=$root/versions/2.0.0.0
mkdir -p "$old/configuration" "$old/JobStore" "$old/event-engine" "$new"
for v in "$old" "$new"; do
  if [ -n "$spooler" ]; then cp -r "$spooler/." "$v/"; else
    mkdir -p "$v/www/health"; echo ok > "$v/www/health/liveness"
    cat > "$v/Spooler.Host" <<'SH'
#!/bin/sh
port=$(python3 -c 'import json;print(json.load(open("configuration/local.json"))["JobReceivingOptions"]["IppPort"])')
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory www
SH
    chmod +x "$v/Spooler.Host"
  fi
done
cat > "$old/configuration/local.json" <<'JSON'
{
  "SpoolerOptions": { "Mode": "Server", "Guid": "6c1f7a52-3f0e-4d0c-9d1e-2d4c5a8b9e10" },
  "HttpServerOptions": { "Host": "127.0.0.1", "Port": 15002, "Scheme": "http" },
  "JobReceivingOptions": { "IppPort": 18630, "IppsPort": 18631, "UseIpp": true, "UseIpps": false, "SQLPRPrt": 18515, "PathToParser": "parser" },
  "SiteServerOptions": { "SiteServers": [ { "Scheme": "http", "Host": "127.0.0.1", "JobServicePort": 15000 } ] },
  "JobStoreOptions": { "Path": "JobStore" },
  "SpoolerUpdateOptions": { "RequireTrustedCertificate": false }
}
JSON
echo '{ "SpoolerOptions": { "Guid": "6c1f7a52-3f0e-4d0c-9d1e-2d4c5a8b9e10" } }' > "$old/configuration/static.json"
echo job > "$old/JobStore/1.job"; echo '// rule' > "$old/event-engine/rule.js"
dotnet publish "$repo/SpoolerUpdater.Host/SpoolerUpdater.Host.csproj" -p:StandIns=true \
  --artifacts-path "$root/build" -o "$new" >/dev/null
ln -sfn "$old" "$root/versions/latest"
(cd "$old" && exec ./Spooler.Host >"$root/spooler-1.0.0.70.log" 2>&1) &
echo $! > "$root/versions/spooler.pid"
echo "Prepared $root; run $new/SpoolerUpdater.Host"
