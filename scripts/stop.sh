#!/usr/bin/env bash
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/../.run" 2>/dev/null || exit 0
for f in nginx sqlserver webservices fastcgi; do
    [ -f $f.pid ] && kill $(cat $f.pid) 2>/dev/null
    rm -f $f.pid
done
pkill -f "fastcgi-mono-server4.exe /applications=/:$(cd .. && pwd)/" 2>/dev/null
exit 0
