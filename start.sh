#!/usr/bin/env bash
# Starts the game server's stand-in and the player together; the player runs until the game quits,
# or for the number of seconds given as the first argument. Run ./build.sh (or dotnet build) first.
set -e
cd "$(dirname "$0")"
dotnet build stubs/Player/Player.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/GameServer/GameServer.csproj -nologo -v q -clp:ErrorsOnly
mono stubs/GameServer/bin/Debug/net48/GameServer.exe &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
mono stubs/Player/bin/Debug/net48/Player.exe "$@"
