#!/bin/sh
# Installs Debian's MariaDB where it is missing, starts it where it is not running, and creates
# database renverix and user renverix@localhost (password renverix) for the tests and the example.
# It can run again and again.
set -e
if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
i=0
until mariadb-admin ping >/dev/null 2>&1; do
    i=$((i + 1))
    [ "$i" -lt 30 ] || { echo "MariaDB did not start" >&2; exit 1; }
    sleep 1
done
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS renverix;
CREATE USER IF NOT EXISTS 'renverix'@'localhost' IDENTIFIED BY 'renverix';
GRANT ALL PRIVILEGES ON renverix.* TO 'renverix'@'localhost';
SQL
