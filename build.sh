#!/usr/bin/env bash
# Builds every project and runs the tests under Mono; exits non-zero on a build error or a failed test.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none | tee /tmp/xunit-$$.log
status=${PIPESTATUS[0]}
set -e
summary=$(grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' /tmp/xunit-$$.log | tail -1)
rm -f /tmp/xunit-$$.log
if [ -n "$summary" ]; then
	read -r total errors failed skipped <<<"$(echo "$summary" | grep -Eo '[0-9]+' | tr '\n' ' ')"
	echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
fi
exit "$status"
