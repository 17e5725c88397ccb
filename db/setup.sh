#!/usr/bin/env bash
# Starts MariaDB if it is not running, creates the CMS database (bxcms, or the name given) and the
# user of the BXCMS connection string in src/App.config, and loads db/schema.sql into it.
# Running it again does no harm.
set -e
db=${1:-bxcms}
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS \`$db\`;
    CREATE USER IF NOT EXISTS 'bxcms'@'localhost' IDENTIFIED BY 'bxcms-local';
    GRANT ALL ON \`$db\`.* TO 'bxcms'@'localhost';"
mysql "$db" < "$(dirname "$0")/schema.sql"
