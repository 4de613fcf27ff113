#!/usr/bin/env bash
# Builds everything, assembles the web root and runs the tests (they start the web root on a free loopback port).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
bash "$here/scripts/build.sh"
dotnet test "$here/tests/Welririx.Core.Reporting.Tests/Welririx.Core.Reporting.Tests.csproj" -nologo
