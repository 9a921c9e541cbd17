#!/usr/bin/env bash
# Starts MariaDB when it is not running, creates the user dms (password dms) and loads db/schema.sql into the database dms.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mariadbd-safe >/dev/null 2>&1 &)
  for _ in $(seq 60); do
    mariadb-admin ping --silent >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'dms'@'localhost' IDENTIFIED BY 'dms';
CREATE USER IF NOT EXISTS 'dms'@'127.0.0.1' IDENTIFIED BY 'dms';
GRANT ALL PRIVILEGES ON *.* TO 'dms'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'dms'@'127.0.0.1';
CREATE DATABASE IF NOT EXISTS dms;
SQL
mariadb -uroot dms < db/schema.sql
