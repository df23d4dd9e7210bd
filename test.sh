#!/usr/bin/env bash
# Builds everything, then runs all tests under Mono and Xvfb. Its last line: "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build PRINODOR.sln -nologo -v q || exit 1
log=$(mktemp)
for try in 1 2 3; do   # xvfb-run -a now and then hands out a display that is not up yet
	(cd tests/bin/Debug && xvfb-run -a -s "-screen 0 1280x1024x24" mono xunit.console.exe PRINODOR.Tests.dll -parallel none -noshadow) 2>&1 | tee "$log"
	grep -q "Could not open display" "$log" || break
done
read -r total errors failed skipped < <(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" | tail -n 1)
rm -f "$log"
[ -n "${total:-}" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ] && [ "$total" -gt 0 ]
