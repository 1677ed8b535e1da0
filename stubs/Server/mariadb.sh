#!/usr/bin/env bash
# Starts MariaDB where it isn't running, and creates the web API stand-in's database (the name given,
# else privalor) with its user and schema. Existing rows stay.
set -euo pipefail
db="${1:-privalor}"
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
  for _ in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS \`$db\`;
  CREATE USER IF NOT EXISTS 'privalor'@'localhost' IDENTIFIED BY 'privalor';
  GRANT ALL PRIVILEGES ON \`$db\`.* TO 'privalor'@'localhost';"
mysql "$db" < "$(dirname "$0")/schema.sql"
