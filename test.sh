#!/bin/bash
# Builds the whole solution and runs all tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build Program.sln -nologo -v q
dotnet build tests/Tests.csproj -nologo -v q
RUNNER=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
export MONO_IOMAP=all
xvfb-run -a mono "$RUNNER" tests/bin/Tests.dll -parallel none -noshadow "$@"
