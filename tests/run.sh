#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/XmlToValnetix.Tests/XmlToValnetix.Tests.csproj -c Release -nologo -v q
paketler=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
xvfb-run -a mono "$paketler/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/XmlToValnetix.Tests/bin/Release/net48/XmlToValnetix.Tests.dll -noshadow "$@"
