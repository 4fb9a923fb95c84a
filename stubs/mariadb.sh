#!/usr/bin/env bash
# Installs and starts MariaDB, the server that the SQL Server stand-in (stubs/SqlServer) hands statements to,
# and creates its account sa. Safe to run again.
set -e
command -v mariadbd >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server; }
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE USER IF NOT EXISTS 'sa'@'localhost' IDENTIFIED BY 'Data2026'; GRANT ALL PRIVILEGES ON *.* TO 'sa'@'localhost'"
