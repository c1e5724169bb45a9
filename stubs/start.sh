#!/usr/bin/env bash
# Installs and starts, on this machine, what the batch job talks to: Debian's MariaDB as the shop's
# MySQL (loaded with src/actualiza_datos.sql and stubs/woocommerce.sql), the ERP's databases
# (stubs/erp.sql in CatalogoS, stubs/pubs.sql in pubs), both logins of src/App.config, and the
# SQL Server stand-in of stubs/SqlServer on port 1433, in the background.
set -euo pipefail
cd "$(dirname "$0")/.."
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" src/App.config; }

if ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start

shop=$(setting CatalogoM) erp=$(setting CatalogoS)
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$shop\`;
CREATE DATABASE IF NOT EXISTS \`$erp\`;
CREATE DATABASE IF NOT EXISTS pubs;
CREATE OR REPLACE USER '$(setting UsuarioM)'@'localhost' IDENTIFIED BY '$(setting ContraseniaM)';
GRANT ALL ON \`$shop\`.* TO '$(setting UsuarioM)'@'localhost';
CREATE OR REPLACE USER '$(setting UsuarioS)'@'localhost' IDENTIFIED BY '$(setting ContraseniaS)';
GRANT ALL ON \`$erp\`.* TO '$(setting UsuarioS)'@'localhost';
GRANT ALL ON pubs.* TO '$(setting UsuarioS)'@'localhost';
SQL
mariadb "$shop" < src/actualiza_datos.sql
mariadb "$shop" < stubs/woocommerce.sql
mariadb "$erp" < stubs/erp.sql
mariadb pubs < stubs/pubs.sql

pkill -f stubs/SqlServer/bin/standin/SqlServer.dll || true
dotnet build stubs/SqlServer -o stubs/SqlServer/bin/standin --nologo -v q
nohup dotnet stubs/SqlServer/bin/standin/SqlServer.dll > stubs/SqlServer/bin/standin.log 2>&1 &
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && exit 0; sleep 0.5; done
echo "SQL Server stand-in did not start; see stubs/SqlServer/bin/standin.log" >&2
exit 1
