#!/usr/bin/env bash
# Builds everything and runs all tests under Xvfb, with the SQL Server and Claude stand-ins
# started here on their own ports and a new database file, stopped at the end.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/SqlServer -c Release -o out/sqlserver -nologo -v q
dotnet build stubs/Claude -c Release -o out/claude -nologo -v q
dotnet build tests/Ferox.Tests -c Release -o out/tests -nologo -v q
data=$(mktemp -d)
out/sqlserver/sqlserver-standin "$data/ferox.db" 14331 > "$data/sqlserver.log" 2>&1 &
sqlserver=$!
out/claude/claude-standin 18081 test-key > "$data/claude.log" 2>&1 &
claude=$!
trap 'kill $sqlserver $claude 2>/dev/null; rm -rf "$data"' EXIT
for port in 14331 18081; do
  for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
done
export XDG_DATA_HOME="$data" MONO_IOMAP=all ANTHROPIC_API_KEY=test-key ANTHROPIC_BASE_URL=http://127.0.0.1:18081
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
xvfb-run -a -s "-screen 0 1400x900x24" mono "$runner" out/tests/Ferox.Tests.dll -parallel none | tee "$data/tests.log" || status=$?
# The runner's summary as one plain closing line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$data/tests.log" | tail -1 |
  while read -r total errors failed skipped; do echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"; done
exit $status
