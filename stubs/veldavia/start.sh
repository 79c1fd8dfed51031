#!/usr/bin/env bash
# Starts the stand-in for the outside Veldavia API used by this project's callers (stubs/veldavia)
# on 127.0.0.1:5080: builds it if needed, stops the instance this script started before (so the
# state is fresh), starts it in the background from data.json (or the data file given as $1) and
# waits until it answers. Log: /tmp/veldavia-stub.log.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
data="$(realpath "${1:-$dir/data.json}")"
dll="$dir/bin/Release/net10.0/Veldavia.dll"
pidfile=/tmp/veldavia-stub.pid log=/tmp/veldavia-stub.log

if [[ ! -f $dll || -n $(find "$dir" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$dll") ]]; then
  dotnet build "$dir" -c Release -nologo -v q >/dev/null
fi

if [[ -f $pidfile ]] && pid=$(cat "$pidfile") && grep -qs Veldavia.dll "/proc/$pid/cmdline"; then
  kill "$pid"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
fi
up() { (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; }
if up; then echo "veldavia stand-in: 127.0.0.1:5080 is taken by a process this script did not start" >&2; exit 1; fi

cd "$dir"
setsid nohup dotnet "$dll" --DataFile "$data" >"$log" 2>&1 </dev/null &
echo $! >"$pidfile"
for _ in $(seq 100); do
  if up; then echo "veldavia stand-in: http://127.0.0.1:5080/ (data $data, log $log)"; exit 0; fi
  kill -0 "$(cat "$pidfile")" 2>/dev/null || break
  sleep 0.2
done
echo "veldavia stand-in did not start; see $log" >&2
exit 1
