#!/usr/bin/env bash
# Stand-in for the product's SQL Server: starts a throwaway MariaDB on 127.0.0.1 in a temporary
# folder, sets DG_DB_CONNECTION to its connection string, runs the command given, then stops the
# server and removes the folder. Exits with the command's status.
set -u
D=$(mktemp -d)
PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mariadb-install-db --user=root --datadir="$D" --auth-root-authentication-method=normal >"$D.log" 2>&1 || { cat "$D.log"; exit 1; }
mariadbd --user=root --datadir="$D" --socket="$D/sock" --port="$PORT" --bind-address=127.0.0.1 --skip-grant-tables >>"$D.log" 2>&1 &
DBPID=$!
trap 'kill $DBPID 2>/dev/null; wait $DBPID 2>/dev/null; rm -rf "$D" "$D.log"' EXIT
for i in $(seq 60); do mariadb-admin --socket="$D/sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
mariadb --socket="$D/sock" -e "CREATE DATABASE dg" || { cat "$D.log"; exit 1; }
export DG_DB_SOCKET="$D/sock"
export DG_DB_CONNECTION="Server=127.0.0.1;Port=$PORT;User ID=root;Database=dg;Allow User Variables=true"
"$@"
