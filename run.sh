#!/bin/bash
# ./run.sh tests: builds everything and runs all tests.
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
cd tests/bin/Debug/net48
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests.dll -noshadow -parallel none
