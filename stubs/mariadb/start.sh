#!/usr/bin/env bash
# Stand-in for the IDK's Oracle database: MariaDB from Debian's packages in Oracle mode
# (sql_mode=ORACLE) on 127.0.0.1:3306, database and user "idk" (as in the IDK's App.config), with the
# dictionary view the IDK reads (dictionary.sql), the IDK's metadata store (iPlat4C.EnvDTE/sql/metadata.sql) and a
# sample of designed tables to apply (sample.sql).
# Run from the project's root: stubs/mariadb/start.sh
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
DIR="${IDK_DB_DIR:-/tmp/idk-mariadb}"
SOCK="$DIR/mariadb.sock"
client() { mariadb --socket="$SOCK" -uroot "$@"; }
if ! mariadb-admin --socket="$SOCK" -uroot ping > /dev/null 2>&1; then
  # A server that the package's install may have started would hold the port.
  service mariadb stop > /dev/null 2>&1 || true
  rm -rf "$DIR"
  mkdir -p "$DIR"
  mariadb-install-db --user=root --datadir="$DIR/data" --auth-root-authentication-method=socket > "$DIR/install.log" 2>&1
  mariadbd --user=root --datadir="$DIR/data" --socket="$SOCK" --pid-file="$DIR/mariadb.pid" \
    --bind-address=127.0.0.1 --port=3306 --sql-mode=ORACLE --skip-log-bin > "$DIR/server.log" 2>&1 &
  for _ in $(seq 60); do mariadb-admin --socket="$SOCK" -uroot ping > /dev/null 2>&1 && break; sleep 1; done
  client -e "CREATE DATABASE idk; CREATE USER 'idk'@'127.0.0.1' IDENTIFIED BY 'idk'; GRANT ALL ON idk.* TO 'idk'@'127.0.0.1';"
  client idk < "$ROOT/stubs/mariadb/dictionary.sql"
  client idk < "$ROOT/iPlat4C.EnvDTE/sql/metadata.sql"
  client idk < "$ROOT/stubs/mariadb/sample.sql"
fi
echo "IDK database up on 127.0.0.1:3306"
