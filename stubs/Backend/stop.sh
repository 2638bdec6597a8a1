#!/usr/bin/env bash
# Back end replacement (stand-in for the servers of the video-rental service that cannot be had): stops the server start.sh started.
PID_FILE=${MELNODEX_BACKEND_STATE:-/tmp/melnodex-backend}/backend.pid
PID=$(cat "$PID_FILE" 2>/dev/null)
if [ -z "$PID" ] || ! grep -qa MelnoDex.Backend "/proc/$PID/cmdline" 2>/dev/null; then
    rm -f "$PID_FILE"; echo "back end replacement not running"; exit 0
fi
kill "$PID"
for _ in $(seq 1 20); do kill -0 "$PID" 2>/dev/null || break; sleep 0.5; done
kill -0 "$PID" 2>/dev/null && kill -9 "$PID"
rm -f "$PID_FILE"
echo "back end replacement stopped (pid $PID)"
