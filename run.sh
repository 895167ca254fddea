#!/usr/bin/env bash
# Builds the solution and starts PetReader_SW with a simulated LPR reader on COM7 (socat pty pair,
# pty shim, per-run Mono registry), on $DISPLAY or under xvfb-run. "bash run.sh test" runs the tests;
# "bash run.sh example [model]" runs the library example against the reader model (LPR, HPR-Lite, GPR+, RS430, 9000, AFX100, RS320, HPR, HPRLogger, NXM).
set -e
cd "$(dirname "$0")"
root=$PWD
dotnet build PetReader_SW.sln -nologo -v q
run=$(mktemp -d /tmp/petreader-run.XXXXXX)
trap 'kill $sim $socat 2>/dev/null || :; wait; [ "$1" != test ] || rm -rf "$run"' EXIT
gcc -shared -fPIC -o "$run/ptyshim.so" stubs/ptyshim.c -ldl
export MONO_IOMAP=all MONO_REGISTRY_PATH=$run/registry BLUETOOTH_DEVICES=$run/bluetooth.txt
x=; [ -z "$DISPLAY" ] && x="xvfb-run -a"
if [ "$1" = test ]; then $x env LD_PRELOAD="$run/ptyshim.so" dotnet test tests/Tests.csproj --no-build; exit; fi
printf 'LPR Reader,0011AABBCCDD,1234\n' > "$BLUETOOTH_DEVICES"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/hardware/devicemap/serialcomm"
echo '<values><value name="\Device\Serial0" type="string">COM7</value></values>' > "$MONO_REGISTRY_PATH/LocalMachine/hardware/devicemap/serialcomm/values.xml"
socat -d -d pty,raw,echo=0,link="$run/COM7" pty,raw,echo=0,link="$run/COM7.dev" 2> "$run/socat.log" & socat=$!
until grep -q "starting data transfer loop" "$run/socat.log"; do sleep 0.1; done
mono stubs/ReaderSimulator/bin/Debug/net48/ReaderSimulator.exe "$run/COM7.dev" "${2:-LPR}" > "$run/simulator.log" & sim=$!
echo "Run folder (Trace.txt, simulator.log): $run"
cd "$run"
[ "$1" = example ] && { env LD_PRELOAD="$run/ptyshim.so" mono "$root/examples/ReaderExample/bin/Debug/net48/ReaderExample.exe" COM7; exit; }
$x env LD_PRELOAD="$run/ptyshim.so" mono "$root/003_PetReaderSW/src/bin/Debug/net48/PetReader_SW.exe"
