#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono (xunit.runner.console).
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Backend.sln -v q -nologo
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mktemp -d)
status=0
mono "$runner" tests/*/bin/*.Tests.dll -noshadow -xml "$out/results.xml" || status=$?
count() { grep -o '<assembly [^>]*' "$out/results.xml" | grep -o " $1=\"[0-9]*\"" | grep -o '[0-9]*' | paste -sd+ | bc; }
passed=$(count passed)
failed=$(count failed)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
