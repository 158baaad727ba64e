#!/usr/bin/env bash
# Builds every project and runs the tests under Mono; exits non-zero on a build error or a failed test.
# The game's own log goes to tests/bin/test-output.log; the runner's lines and failures are printed.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
log=tests/bin/test-output.log
set +e
mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none > "$log" 2>&1
status=$?
set -e
awk '/\[FAIL\]/ { fail = 1; print; next }
	fail && /^      / { print; next }
	{ fail = 0 }
	/^  (Discover|Start|Finish)|=== TEST|Total: [0-9]/ { print }' "$log"
summary=$(grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" | tail -1)
if [ -n "$summary" ]; then
	read -r total errors failed skipped <<<"$(echo "$summary" | grep -Eo '[0-9]+' | tr '\n' ' ')"
	echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
else
	echo "the test runner gave no summary" >&2
	[ "$status" -ne 0 ] || status=1
fi
exit "$status"
