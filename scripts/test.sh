#!/usr/bin/env bash
# Builds the site, its stand-ins and the tests, starts the stand-ins and the site on a fresh
# database, runs every NUnit test under Mono, then stops what it started.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/VelviRa.Tests/VelviRa.Tests.csproj -nologo -v q
FRESH=1 bash scripts/start.sh
trap 'bash scripts/stop.sh' EXIT
PKG="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
mkdir -p .run
set +e
mono "$PKG/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" tests/VelviRa.Tests/bin/VelviRa.Tests.dll \
    --result=.run/TestResult.xml "$@"
rc=$?
set -e
exit $rc
