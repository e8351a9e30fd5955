#!/usr/bin/env bash
# Builds everything and runs all tests; prints "N passed, N failed" at the end.
set -eo pipefail
cd "$(dirname "$0")/.."
log=$(mktemp)
status=0
bash tests/netns.sh
dotnet test Minonia.slnx 2>&1 | tee "$log" || status=$?
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
rm -f "$log"
echo "$passed passed, $failed failed"
exit $status
