#!/usr/bin/env bash
# Builds the library and runs its tests against a throwaway MariaDB, forms under Xvfb.
cd "$(dirname "$0")" && exec stubs/with-db.sh xvfb-run -a dotnet test tests "$@"
