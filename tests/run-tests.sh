#!/usr/bin/env bash
# Builds everything and runs the tests under mono on their own Xvfb, against the stand-in
# service and a SoftHSM2 token that the tests make in a scratch folder.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
dotnet build IxbeVik.slnx -nologo -v q >/dev/null || dotnet build IxbeVik.slnx -nologo -v q
export IXBEVIK_TEST_WORK=$(mktemp -d /tmp/ixbevik-tests.XXXXXX)
export SOFTHSM2_CONF=$IXBEVIK_TEST_WORK/token/softhsm2.conf
export LD_LIBRARY_PATH=$IXBEVIK_TEST_WORK/token/lib:${LD_LIBRARY_PATH:-}
# The driver folder must exist before mono starts: the loader skips a folder it found missing.
bash stubs/token/make-token.sh "$IXBEVIK_TEST_WORK/token" >/dev/null
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/IxbeVik.Tests/bin/Debug/net48/IxbeVik.Tests.dll \
    -parallel none -noshadow -xml "$IXBEVIK_TEST_WORK/results.xml" "$@" || status=$?
python3 - "$IXBEVIK_TEST_WORK/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print("%s passed, %s failed, %s skipped" % (a.get('passed'), int(a.get('failed')) + int(a.get('errors')), a.get('skipped')))
PY
exit $status
