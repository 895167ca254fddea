#!/usr/bin/env bash
# Builds the solution and starts PetReader_SW with simulated LPR readers: on COM7 (serial) and COM8
# (USB), each a socat pty pair, with the pty shim and a per-run Mono registry, on $DISPLAY or under
# xvfb-run. "bash run.sh test" runs the tests; "bash run.sh example [model]" runs the library
# example against the reader model (LPR, HPR-Lite, GPR+, RS430, 9000, AFX100, RS320, HPR, HPRLogger, NXM).
set -e
cd "$(dirname "$0")"
root=$PWD
dotnet build PetReader_SW.sln -nologo -v q
run=$(mktemp -d /tmp/petreader-run.XXXXXX)
pids=
trap 'kill $pids 2>/dev/null || :; wait; [ "$1" != test ] || rm -rf "$run"' EXIT
gcc -shared -fPIC -o "$run/ptyshim.so" stubs/ptyshim.c -ldl
export MONO_IOMAP=all MONO_REGISTRY_PATH=$run/registry BLUETOOTH_DEVICES=$run/bluetooth.txt PETREADER_USB_DEVICES=$run/usb.txt
x=; [ -z "$DISPLAY" ] && x="xvfb-run -a"
if [ "$1" = test ]; then $x env LD_PRELOAD="$run/ptyshim.so" dotnet test tests/Tests.csproj --no-build; exit; fi
printf 'LPR Reader,0011AABBCCDD,1234\n' > "$BLUETOOTH_DEVICES"
printf '25E5 0010 Ports COM8\n' > "$PETREADER_USB_DEVICES"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/hardware/devicemap/serialcomm"
echo '<values><value name="\Device\Serial0" type="string">COM7</value></values>' > "$MONO_REGISTRY_PATH/LocalMachine/hardware/devicemap/serialcomm/values.xml"
reader() { # port model: a simulated reader on the device end of the pty pair $run/port
	socat -d -d pty,raw,echo=0,link="$run/$1" pty,raw,echo=0,link="$run/$1.dev" 2> "$run/socat-$1.log" & pids="$pids $!"
	until grep -q "starting data transfer loop" "$run/socat-$1.log"; do sleep 0.1; done
	mono "$root"/stubs/ReaderSimulator/bin/Debug/net48/ReaderSimulator.exe "$run/$1.dev" "$2" > "$run/simulator-$1.log" & pids="$pids $!"
}
reader COM7 "${2:-LPR}"
echo "Run folder (Trace.txt, simulator logs): $run"
cd "$run"
[ "$1" = example ] && { env LD_PRELOAD="$run/ptyshim.so" mono "$root/examples/ReaderExample/bin/Debug/net48/ReaderExample.exe" COM7; exit; }
reader COM8 LPR
$x env LD_PRELOAD="$run/ptyshim.so" mono "$root/PetReader_SW/bin/Debug/net48/PetReader_SW.exe"
