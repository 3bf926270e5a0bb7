#!/usr/bin/env bash
# Starts a throwaway MariaDB, loads the sample rows, builds the example and shows its window
# (under xvfb-run where there is no display). The server stops when the window closes.
# "examples/run.sh proc" lists the rows through the sample procedure.
cd "$(dirname "$0")/.." || exit 1
exec stubs/with-db.sh bash -c '
  mariadb --socket="$DG_DB_SOCKET" dg < examples/sample.sql || exit 1
  dotnet build examples/ListExample -o examples/bin -v q -nologo || exit 1
  if [ -n "${DISPLAY:-}" ]; then mono examples/bin/ListExample.exe "$@"; else xvfb-run -a mono examples/bin/ListExample.exe "$@"; fi
' run "$@"
