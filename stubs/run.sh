#!/bin/bash
# Makes the run folder of the scripts (see README.md) in the folder $1: files named as Windows paths, such as
# "stockfish_engine\ExeConnector.exe", each a launcher of a stand-in built in stubs/. With more arguments,
# it then starts the example there with them. Engines come from Debian's stockfish.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
bin=bin/Debug/net10.0
mkdir -p "$1" && cd "$1"
mkdir -p 'stockfish_engine\' 'rybka_engine\'
printf '#!/bin/sh\nexec dotnet "%s" 5052 /usr/games/stockfish\n' "$stubs/ExeConnector/$bin/ExeConnector.dll" > 'stockfish_engine\ExeConnector.exe'
printf '#!/bin/sh\nexec dotnet "%s" 5051 /usr/games/stockfish\n' "$stubs/ExeConnector/$bin/ExeConnector.dll" > 'rybka_engine\ExeConnector.exe'
printf '#!/bin/sh\nexec dotnet "%s" "$0" "$@"\n' "$stubs/CraftyCall/$bin/CraftyCall.dll" > 'crafty_engine\CraftyCall.exe'
printf '#!/bin/sh\nexec dotnet "%s" "$0" /usr/games/stockfish\n' "$stubs/Crafty/$bin/Crafty.dll" > 'crafty_engine\crafty-22.0-win32.exe'
cp "$stubs/../src/Scripts/Crafty.ini" 'crafty_engine\Crafty.ini'
chmod +x ./*.exe
shift
[ $# -eq 0 ] || exec dotnet "$stubs/../example/$bin/Example.dll" "$@"
