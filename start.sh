#!/bin/bash
# Builds MivaVel and starts it; with no DISPLAY set it runs under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build MivaVel.slnx -v q -nologo
export MONO_IOMAP=all
# Price-server stand-in (stubs/PriceServer) on 127.0.0.1:11112, stopped when the program exits. It
# makes its random-walk tick data when absent; the settings file gets Server=127.0.0.1 when it has none.
PRICES=stubs/PriceServer/data
[ -d "$PRICES/ticks" ] || mono stubs/PriceServer/bin/Debug/net48/PriceServer.exe --make-data 11112 "$PRICES"
mono stubs/PriceServer/bin/Debug/net48/PriceServer.exe 11112 "$PRICES" &
PRICE_PID=$!
trap 'kill $PRICE_PID' EXIT
INI=~/.local/share/MivaVel/MivaVel/MivaVel.ini
mkdir -p "$(dirname "$INI")"; touch "$INI"
if ! grep -qi '^ *server *=' "$INI"; then
  if grep -qi '^\[options\]' "$INI"; then sed -i '0,/^\[[Oo][Pp][Tt][Ii][Oo][Nn][Ss]\]/s//&\nServer=127.0.0.1/' "$INI"; else printf '[OPTIONS]\nServer=127.0.0.1\n' >> "$INI"; fi
fi
APP=002_MivaVel/bin/Debug/net48/MivaVel.exe
if [ -n "$DISPLAY" ]; then mono "$APP"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$APP"; fi
