#!/usr/bin/env bash
# Builds the module and its stand-ins and assembles the web root in web/ (not committed).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
web="$here/web"
dotnet build "$here/src/Welririx.Core.Reporting.csproj" -nologo -v:q
out="$here/src/bin/Debug/net48"
mkdir -p "$web/bin" "$web/Reporting" "$web/App_Data/schema" "$web/App_Data/Temp"
cp "$here/src/web.config" "$web/web.config"
cp "$out"/Welririx.*.dll "$out"/CrystalDecisions.dll "$web/bin/"
cp "$here"/src/Pages/* "$here"/stubs/Welririx.Platform/Pages/* "$web/Reporting/"
cp "$here/src/schema.sql" "$web/App_Data/schema/01-schema.sql"
cp "$here/stubs/Welririx.Platform/seed.sql" "$web/App_Data/schema/02-seed.sql"
echo "web root assembled in $web"
