#!/bin/bash
# Builds MivaVel and starts it; with no DISPLAY set it runs under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build MivaVel.slnx -v q -nologo
export MONO_IOMAP=all
APP=002_MivaVel/bin/Debug/net48/MivaVel.exe
if [ -n "$DISPLAY" ]; then mono "$APP"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$APP"; fi
