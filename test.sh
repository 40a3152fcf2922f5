#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono (xunit.runner.console): first the
# library tests (they start their own stand-ins), then the program with ./start.sh and the tests
# of the web application through HTTP, one at a time (they share the database); the program is stopped
# again at the end.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Backend.sln -v q -nologo
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mktemp -d)
status=0
libs=$(ls tests/*/bin/*.Tests.dll | grep -v '/Web.Tests.dll$')
mono "$runner" $libs -noshadow -xml "$out/libs.xml" || status=$?
./start.sh
trap './start.sh stop' EXIT
mono "$runner" tests/Web.Tests/bin/Web.Tests.dll -noshadow -parallel none -xml "$out/web.xml" || status=$?
count() { cat "$out"/*.xml | grep -o '<assembly [^>]*' | grep -o " $1=\"[0-9]*\"" | grep -o '[0-9]*' | paste -sd+ | bc; }
passed=$(count passed)
failed=$(count failed)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
