#!/usr/bin/env bash
# Stand-in for the Windows service manager: starts the built LService.exe under mono-service (in the background,
# its PID in LService.lock beside the exe), after setting up here what Windows always has: the Run key that
# addStartup writes to, in Mono's registry, and the stand-ins in this folder first on PATH.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
dir=$(cd "$stubs/../src/bin/Debug/net48" && pwd)
mkdir -p "${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/windows/currentversion/run"
export PATH="$stubs:$PATH"
cd "$dir"
# a lock left behind by a service process that died would keep mono-service from starting
if [ -f LService.lock ] && ! kill -0 "$(cat LService.lock)" 2>/dev/null; then rm LService.lock; fi
mono-service -l:"$dir/LService.lock" -d:"$dir" LService.exe
