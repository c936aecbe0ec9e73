#!/bin/bash
# Builds MivaVel and starts it with the login and price-server stand-ins; with no DISPLAY set it
# runs under Xvfb. The stand-ins stop when the program exits.
set -e
cd "$(dirname "$0")"
dotnet build MivaVel.slnx -v q -nologo
export MONO_IOMAP=all

# The settings file gets LoginAddress and Server in [OPTIONS] when it has none.
INI="$HOME/.local/share/MivaVel/MivaVel/MivaVel.ini"
mkdir -p "$(dirname "$INI")"; touch "$INI"
set_option() {
  grep -qi "^ *$1 *=" "$INI" && return
  if grep -qi '^ *\[OPTIONS\]' "$INI"; then sed -i "0,/^ *\[OPTIONS\]/I s//&\n$1=$2/" "$INI"
  else printf '\n[OPTIONS]\n%s=%s\n' "$1" "$2" >> "$INI"; fi
}
set_option LoginAddress http://127.0.0.1:8088/code/login.php
set_option Server 127.0.0.1

# Login service stand-in (stubs/LoginServer) on 127.0.0.1:8088.
mono stubs/LoginServer/bin/Debug/net48/LoginServer.exe 8088 stubs/LoginServer/accounts.txt &
LOGIN_PID=$!
# Price-server stand-in (stubs/PriceServer) on 127.0.0.1:11112. Its random-walk tick data runs to
# six hours past the time it is made, so it is made again when absent or older than that.
PRICES=stubs/PriceServer/data
if [ -z "$(find "$PRICES/ticks" -type f -mmin -360 2>/dev/null | head -1)" ]; then
  mono stubs/PriceServer/bin/Debug/net48/PriceServer.exe --make-data 11112 "$PRICES"
fi
mono stubs/PriceServer/bin/Debug/net48/PriceServer.exe 11112 "$PRICES" &
PRICE_PID=$!
trap 'kill $LOGIN_PID $PRICE_PID 2>/dev/null' EXIT

APP=MivaVel/bin/Debug/net48/MivaVel.exe
if [ -n "$DISPLAY" ]; then mono "$APP"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$APP"; fi
