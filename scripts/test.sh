#!/usr/bin/env bash
# Builds everything, assembles the web root and runs the tests (they start the web root on a free loopback port).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
bash "$here/scripts/build.sh"
log="$(mktemp)"
status=0
dotnet test "$here/tests/Welririx.Core.Reporting.Tests/Welririx.Core.Reporting.Tests.csproj" -nologo 2>&1 | tee "$log" || status=$?
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log" | tail -1
rm -f "$log"
exit "$status"
