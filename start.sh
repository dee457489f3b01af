#!/usr/bin/env bash
# Starts Ask Ferox with its stand-ins: the SQL Server stand-in on 127.0.0.1:14330 (data in
# data/ferox.db, created with the sample company on first start) and the Claude API stand-in on
# 127.0.0.1:18080 (key standin-key, answering after 1.5 s). Arguments go to the program:
# --teach gives the Teach right, --no-right opens it as a user without the Use right.
# ANTHROPIC_API_KEY, when set (even empty), is used as it is.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/SqlServer -c Release -o out/sqlserver -nologo -v q > /dev/null
dotnet build stubs/Claude -c Release -o out/claude -nologo -v q > /dev/null
dotnet build src -c Release -o out/ferox -nologo -v q > /dev/null
mkdir -p data
out/sqlserver/sqlserver-standin data/ferox.db 14330 > data/sqlserver.log 2>&1 &
pids=$!
out/claude/claude-standin 18080 standin-key 1500 > data/claude.log 2>&1 &
pids="$pids $!"
trap 'kill $pids 2>/dev/null' EXIT
for port in 14330 18080; do
  for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
done
export MONO_IOMAP=all ANTHROPIC_BASE_URL=http://127.0.0.1:18080 ANTHROPIC_API_KEY="${ANTHROPIC_API_KEY-standin-key}"
if [ -n "${DISPLAY:-}" ]; then mono out/ferox/ferox.exe "$@"; else xvfb-run -a -s "-screen 0 1400x900x24" mono out/ferox/ferox.exe "$@"; fi
