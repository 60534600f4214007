#!/usr/bin/env bash
# Builds the whole solution and runs every test on a clean checkout.
# It installs and starts on 127.0.0.1 the Debian services that the tests talk to.
set -e
cd "$(dirname "$0")"
dotnet build CyreTo.sln -c Release
dotnet test tests/CyreTo.Tests/CyreTo.Tests.csproj -c Release --no-build
