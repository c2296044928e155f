#!/usr/bin/env bash
# Builds the program, the stand-in websites and the tests, then runs every test under Mono.
set -u
cd "$(dirname "$0")"
for p in src/HousePost.csproj stubs/SiteStub.csproj tests/HouseClient.Tests.csproj; do
  dotnet build "$p" -nologo -v q 2>&1 | grep -E " error " | sort -u
  [ "${PIPESTATUS[0]}" = 0 ] || { echo "build of $p failed"; echo "0 passed, 1 failed"; exit 1; }
done
runner=$(ls "$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')"xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mktemp)
mono "$runner" tests/bin/Debug/net48/HouseClient.Tests.dll -parallel collections "$@" 2>&1 | tee "$out"
summary=$(grep -E "Total: [0-9]+" "$out" | tail -n 1)
rm -f "$out"
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" = 0 ]
