# Builds the native stand-ins into bin/ and sets the environment the program, the example and the
# tests run in. Sourced by test.sh and the start commands in README.md.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mkdir -p "$ROOT/bin"
gcc -shared -fPIC -O2 -o "$ROOT/bin/libSiSecurity.so" "$ROOT/stubs/SiSecurity/SiSecurity.c" -lcrypto || return 1
gcc -shared -fPIC -O2 -o "$ROOT/bin/libkernel32stub.so" "$ROOT/stubs/kernel32/kernel32stub.c" -lpthread || return 1
export MONO_IOMAP=all
# Mono's own configuration plus the map of kernel32.dll to the stand-in; kept out of Core.dll.config,
# which AppSettings rewrites.
sed 's|</configuration>|\t<dllmap dll="i:kernel32.dll" target="libkernel32stub.so" os="!windows"/>\n</configuration>|' /etc/mono/config > "$ROOT/bin/mono.config"
export MONO_CONFIG="$ROOT/bin/mono.config"
export SISECURITY_STORE="$ROOT/bin/sisecurity"
export MONO_REGISTRY_PATH="$ROOT/bin/registry"
mkdir -p "$SISECURITY_STORE"
python3 "$ROOT/stubs/registry/make_tz_hive.py" "$MONO_REGISTRY_PATH" || return 1
# Windows Forms needs a display: without one, an Xvfb server on :99 stands in.
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    if ! xdpyinfo -display :99 >/dev/null 2>&1; then
        rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
        setsid Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 < /dev/null &
        for i in $(seq 50); do xdpyinfo -display :99 >/dev/null 2>&1 && break; sleep 0.2; done
    fi
fi
