#!/bin/bash
# Builds the solution into bin/, runs the tests under Mono and prints "N passed, N failed".
cd "$(dirname "$0")"
dotnet build DbProcs.sln -c Release -nologo -v q || exit 1
source ./env.sh || exit 1
db/up.sh --fresh || exit 1
cd bin
RUNNER="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono --debug "$RUNNER" Tests.dll -noshadow -parallel none 2>&1 | tee test.log
rc=${PIPESTATUS[0]}
python3 - test.log <<'PY'
import re, sys
m = re.findall(r'Total: (\d+), Errors: (\d+), Failed: (\d+), Skipped: (\d+)', open(sys.argv[1]).read())
total, errors, failed, skipped = map(int, m[-1]) if m else (0, 1, 0, 0)
print(f'{total - errors - failed - skipped} passed, {errors + failed} failed')
PY
exit $rc
