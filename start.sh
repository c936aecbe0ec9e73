#!/bin/bash
# Builds MivaVel and starts it; with no DISPLAY set it runs under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build MivaVel.slnx -v q -nologo
export MONO_IOMAP=all
# Login service stand-in (stubs/LoginServer) on 127.0.0.1:8088, stopped when the program exits;
# LoginAddress is written into the settings file when it has none.
LOGIN_URL=http://127.0.0.1:8088/code/login.php
INI="$HOME/.local/share/MivaVel/MivaVel/MivaVel.ini"
mkdir -p "$(dirname "$INI")"
if [ ! -f "$INI" ]; then printf '[OPTIONS]\nLoginAddress=%s\n' "$LOGIN_URL" > "$INI"
elif ! grep -qi '^ *LoginAddress *=' "$INI"; then
  if grep -qi '^ *\[OPTIONS\]' "$INI"; then sed -i "/^ *\[OPTIONS\]/I a LoginAddress=$LOGIN_URL" "$INI"
  else printf '\n[OPTIONS]\nLoginAddress=%s\n' "$LOGIN_URL" >> "$INI"; fi
fi
mono stubs/LoginServer/bin/Debug/net48/LoginServer.exe 8088 stubs/LoginServer/accounts.txt &
LOGIN_PID=$!
trap 'kill $LOGIN_PID 2>/dev/null' EXIT
APP=002_MivaVel/bin/Debug/net48/MivaVel.exe
if [ -n "$DISPLAY" ]; then mono "$APP"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$APP"; fi
