#!/bin/bash
# Builds the program, the launcher and the tests, runs the tests under Mono in Xvfb, and ends with
# the line "N passed, N failed" read from out/results.xml (exit 0 only when all pass).
# Under Mono the test process can hang at its very end, after the results are written, while the
# runtime stops the program's parked worker threads: once the results file has stood for 60 s the
# process is ended, and the results decide. A run that has not ended after 1200 s (a whole run takes
# about a minute) prints its threads' stacks and is ended, so that a hang shows as a failure.
cd "$(dirname "$0")/.." || exit 1
rm -f out/results.xml
dotnet build tests/Tests.csproj -nologo -v:q || { echo "0 passed, 1 failed"; exit 1; }
MONO_IOMAP=all MONO_REGISTRY_PATH=$PWD/stubs/registry xvfb-run -a -s "-screen 0 1280x1024x24" \
	mono out/runner/xunit.console.exe out/tests/Tests.dll -noappdomain -parallel none -xml out/results.xml &
runner=$!
# Ends the runner, its xvfb-run wrapper and the test process.
end_runner() {
	pkill -KILL -P $runner 2>/dev/null; pkill -KILL -f "xunit.console.exe out/tests/Tests.dll"; kill -KILL $runner 2>/dev/null
}
waited=0
elapsed=0
while kill -0 $runner 2>/dev/null; do
	sleep 1
	elapsed=$((elapsed + 1))
	if [ $elapsed -ge 1200 ]; then
		echo "the tests did not end within 1200 s: their threads follow, and the process is ended"
		pkill -QUIT -f "xunit.console.exe out/tests/Tests.dll"; sleep 5
		end_runner
		break
	fi
	if [ -s out/results.xml ]; then
		waited=$((waited + 1))
		if [ $waited -ge 60 ]; then
			echo "the test process did not end 60 s after writing its results: ended"
			end_runner
			break
		fi
	fi
done
wait $runner 2>/dev/null
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse("out/results.xml").getroot().find("assembly")
    passed, failed = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", 0))
except Exception:
    passed, failed = 0, 1
print(f"{passed} passed, {failed} failed")
sys.exit(0 if failed == 0 and passed > 0 else 1)
PY
