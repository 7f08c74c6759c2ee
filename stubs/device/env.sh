# env.sh (stubs/device): sourced by the test command and run-rentevia.sh to set up RENTEVIA's device
# stand-in: builds stubs/ptyshim, starts Xvfb :99 when there is no DISPLAY, a socat pty pair
# /tmp/ttyV0 (RENTEVIA) <-> /tmp/ttyV1 (stand-in), and the stand-in with its memories in $DEVICE_DIR.
# Needs `dotnet build` of stubs/device first. The ids of the background processes go to
# .run/device.pids; the caller stops them.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)
SHIM=$ROOT/stubs/ptyshim/ptyshim.so
[ -f "$SHIM" ] || gcc -shared -fPIC -o "$SHIM" "$ROOT/stubs/ptyshim/ptyshim.c" -ldl || return 1
PIDS=$ROOT/.run/device.pids
mkdir -p "$ROOT/.run"
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
    echo $! >> "$PIDS"
    export DISPLAY=:99
    while [ ! -e /tmp/.X11-unix/X99 ]; do sleep 0.1; done
fi
export DEVICE_DIR=${DEVICE_DIR:-$ROOT/.run/device}
mkdir -p "$DEVICE_DIR"
rm -f /tmp/ttyV0 /tmp/ttyV1
socat pty,raw,echo=0,link=/tmp/ttyV0 pty,raw,echo=0,link=/tmp/ttyV1 &
echo $! >> "$PIDS"
while [ ! -e /tmp/ttyV0 ] || [ ! -e /tmp/ttyV1 ]; do sleep 0.1; done
LD_PRELOAD=$SHIM mono "$ROOT/stubs/device/bin/Device.exe" /tmp/ttyV1 "$DEVICE_DIR" &
echo $! >> "$PIDS"
sleep 1
export LD_PRELOAD=$SHIM
