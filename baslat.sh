#!/bin/bash
# Starts the installer with the switches given (none, /kaldir, /sessiz, /hedef K, /launcherdene K ...)
# against the download server stand-in, which serves a small sample client package and the launcher
# stand-in from a temporary folder on 127.0.0.1; the server stops when the installer ends.
set -e
cd "$(dirname "$0")"
./yap.sh > /dev/null
sunucu=$(mktemp -d)
mkdir -p "$sunucu/paket/cstrike"
echo "Alchemy örnek istemci paketi" > "$sunucu/paket/cstrike/beni_oku.txt"
(cd "$sunucu/paket" && python3 -m zipfile -c ../istemci.zip cstrike)
cp stubs/Launcher/bin/Debug/net48/AlchemyLauncher.exe "$sunucu/"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mono stubs/Sunucu/bin/Debug/net48/Sunucu.exe "$sunucu" "$port" > "$sunucu/sunucu.log" 2>&1 &
pid=$!
trap 'kill $pid 2> /dev/null; rm -rf "$sunucu"' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
kod=0
ALCHEMY_KOK="http://127.0.0.1:$port/" LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" \
    mono src/bin/Debug/net48/AlchemyKurulum.exe "$@" || kod=$?
echo "çıkış kodu: $kod"
exit $kod
