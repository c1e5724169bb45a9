#!/usr/bin/env bash
# Installs and starts, on this machine, what the batch job talks to: Debian's MariaDB as the shop's
# MySQL (loaded with src/actualiza_datos.sql and stubs/woocommerce.sql) and the login of src/App.config.
set -euo pipefail
cd "$(dirname "$0")/.."
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" src/App.config; }

if ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start

shop=$(setting CatalogoM)
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$shop\`;
CREATE OR REPLACE USER '$(setting UsuarioM)'@'localhost' IDENTIFIED BY '$(setting ContraseniaM)';
GRANT ALL ON \`$shop\`.* TO '$(setting UsuarioM)'@'localhost';
SQL
mariadb "$shop" < src/actualiza_datos.sql
mariadb "$shop" < stubs/woocommerce.sql
