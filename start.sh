#!/bin/sh
# 启动智慧列车信息查询：工作目录（默认 run/）中没有数据文件时由 data/ejourney.sql 生成；
# 更新服务器替身（端口同 src/App.config）和没有屏幕时的 Xvfb :99 在后台启动并一直留着，
# 因为下载更新后程序会自己重启，还要用到它们；再在 mono 下运行程序。
set -eu
top=$(cd "$(dirname "$0")" && pwd)
work=${1:-$top/run}
mkdir -p "$work/server"
cd "$work"
[ -f '\jalrirex\ejourney.dll' ] || sqlite3 '\jalrirex\ejourney.dll' < "$top/data/ejourney.sql"
[ -f server/ejourney.dll ] || cp '\jalrirex\ejourney.dll' server/ejourney.dll
python3 "$top/stubs/update_server.py" server 8731 >> server.log 2>&1 &
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    Xvfb :99 -screen 0 1280x800x24 > /dev/null 2>&1 &
fi
sleep 1
exec mono "$top/src/bin/Debug/net48/TrainInfo.exe"
