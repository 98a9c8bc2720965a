#!/usr/bin/env bash
# Builds the solution, makes the https certificate of the tests' RK7 stand-in and runs the tests under Mono; installs Mono from Debian's packages when it is missing.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! dpkg -s libsqlite3-0 >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete libsqlite3-0
fi
dotnet build Ralvavio.Fennovex.slnx -nologo -v q
# The tests' RK7 XML-interface stand-in listens on https://localhost:5444.
bash stubs/Servers/setup-https.sh 5444
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mktemp)
status=0
mono "$runner" tests/bin/Debug/net48/Ralvavio.Fennovex.Tests.dll -noshadow | tee "$out" || status=$?
# The closing line in the plain form: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" | tail -n 1 |
  { read -r total errors failed skipped && echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; } || true
rm -f "$out"
exit "$status"
