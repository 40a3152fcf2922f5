#!/bin/bash
# Starts the back end on this machine (run as root, after
# `dotnet build 003_CrmAppServerWeb/CrmAppServerWeb.csproj` and `dotnet build stubs/StandIns`):
#  1. MariaDB, with database crmdb loaded from 003_CrmAppServerWeb/App_Data/crmdb.sql the first
#     time, and the user of Web.config's connection strings;
#  2. stubs/hosts/up.sh (outside hostnames -> this machine) and the stand-ins ($STANDINS);
#  3. the web application under fastcgi-mono-server4 (127.0.0.1:9001) behind nginx on
#     http://127.0.0.1:8080/.
# Usage: ./start.sh        start and print the address
#        ./start.sh stop   stop what the start started
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
web=$root/003_CrmAppServerWeb
state=/run/crm-backend
conf=/etc/nginx/conf.d/crm-backend.conf
# "Class prefix" pairs for StandIns.exe.
STANDINS=${STANDINS:-"WeChatApiStandIn http://127.0.0.1:8271/ PayWxStandIn http://127.0.0.1:8241/ CrmStandIn http://127.0.0.1:8261/ SmsSoapStandIn http://127.0.0.1:8281/ ParkStandIn http://127.0.0.1:8221/ SmsMwptStandIn http://127.0.0.1:8285/ PosStandIn http://127.0.0.1:8291/ DmMallStandIn http://127.0.0.1:8292/ ZtStandIn http://127.0.0.1:8293/ CardActivateStandIn http://127.0.0.1:8294/ EStampStandIn http://127.0.0.1:8295/ BfcrmXmlStandIn http://127.0.0.1:8296/"}
# The user of Web.config's CRMDB/CRMDB_0; Web.config holds this password in PasswordEncryptUtils form.
DB_USER=crm
DB_PASS=CrmDb2024pw
# The same app id/secret and pay key as Web.config (WXAPPID, WXAPPSECRET, KEY).
export WECHAT_APPID=wx00standin000001 WECHAT_APPSECRET=standin0secret0000000000000000000
export WXPAY_KEY=standin0paykey000000000000000000

nginx_running() { [ -s /run/nginx.pid ] && kill -0 "$(cat /run/nginx.pid)" 2>/dev/null; }

stop() {
  for p in fastcgi standins; do
    if [ -s "$state/$p.pid" ]; then kill "$(cat "$state/$p.pid")" 2>/dev/null || true; rm -f "$state/$p.pid"; fi
  done
  rm -f "$conf"
  if [ -e "$state/nginx.started" ]; then nginx -s quit 2>/dev/null || true; rm -f "$state/nginx.started"
  elif nginx_running; then nginx -s reload; fi
  if [ -e "$state/mariadb.started" ]; then /etc/init.d/mariadb stop >/dev/null; rm -f "$state/mariadb.started"; fi
  echo "stopped"
}

if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
mkdir -p "$state"
if [ -s "$state/fastcgi.pid" ] && kill -0 "$(cat "$state/fastcgi.pid")" 2>/dev/null; then
  echo "already running on http://127.0.0.1:8080/ (./start.sh stop first)"; exit 0
fi

# 1. database (the SQL names some tables in lower or mixed case: table names are case-insensitive)
cnf=/etc/mysql/mariadb.conf.d/99-crm-backend.cnf
if [ ! -f "$cnf" ]; then
  printf '[mysqld]\nlower_case_table_names=1\n' > "$cnf"
  if mysqladmin ping --silent >/dev/null 2>&1; then /etc/init.d/mariadb restart >/dev/null; fi
fi
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  /etc/init.d/mariadb start >/dev/null
  touch "$state/mariadb.started"
fi
if [ "$(mysql -N -e "select count(*) from information_schema.tables where table_schema='crmdb'")" = "0" ]; then
  mysql -e "create database if not exists crmdb character set utf8mb4"
  mysql crmdb < "$web/App_Data/crmdb.sql"
fi
mysql crmdb < "$web/App_Data/settings.sql"
mysql -e "create user if not exists '$DB_USER'@'127.0.0.1' identified by '$DB_PASS';
          create user if not exists '$DB_USER'@'localhost' identified by '$DB_PASS';
          grant all on crmdb.* to '$DB_USER'@'127.0.0.1'; grant all on crmdb.* to '$DB_USER'@'localhost';"

# 2. nginx site for the web application, outside hosts and stand-ins
cat > "$conf" <<CONF
# Written by start.sh: the web application (fastcgi-mono-server4) on 127.0.0.1:8080.
server {
    listen 127.0.0.1:8080;
    root $web;
    location / {
        fastcgi_pass 127.0.0.1:9001;
        include /etc/nginx/fastcgi_params;
        fastcgi_param PATH_INFO "";
        fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
}
CONF
nginx_running || touch "$state/nginx.started"
bash "$root/stubs/hosts/up.sh"

exe=$root/stubs/StandIns/bin/StandIns.exe
[ -f "$exe" ] || exe=$root/stubs/StandIns/bin/Debug/StandIns.exe
# shellcheck disable=SC2086
nohup mono "$exe" $STANDINS > "$state/standins.log" 2>&1 &
echo $! > "$state/standins.pid"

# 3. web application
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9001 > "$state/fastcgi.log" 2>&1 &
echo $! > "$state/fastcgi.pid"
for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -m 60 http://127.0.0.1:8080/WXHandler.ashx || true)
  case $code in 000|502|503) sleep 1 ;; *) break ;; esac
done
echo "back end on http://127.0.0.1:8080/ (WXHandler.ashx, WeChatInterface.ashx, WeChatInteractiveHandler.ashx, CrmHandler.ashx, WeChatPay.ashx, WebForm1.aspx); logs in $state"
