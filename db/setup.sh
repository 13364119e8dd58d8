#!/bin/sh
# Creates the role torvoza and the database $1 (default torvoza) anew, and loads schema.sql. Run as root.
set -e
db=${1:-torvoza}
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
DO \$\$ BEGIN CREATE ROLE torvoza LOGIN PASSWORD 'torvoza'; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$;
DROP DATABASE IF EXISTS $db;
CREATE DATABASE $db OWNER torvoza;
SQL
PGPASSWORD=torvoza psql -q -v ON_ERROR_STOP=1 -h localhost -U torvoza -d "$db" -f "$(dirname "$0")/schema.sql"
