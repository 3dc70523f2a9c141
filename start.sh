#!/usr/bin/env bash
# Installs what is missing, builds the site, creates the database from db/schema.sql and
# stubs/sample-data.sql (afresh at every start), and serves the Result Print page with
# fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080/, with the chatbot stand-in on 8081.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
NEED=""
for PKG in mono-devel mono-fastcgi-server4 nginx-light postgresql; do
    dpkg -s $PKG >/dev/null 2>&1 || NEED="$NEED $PKG"
done
if [ -n "$NEED" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $NEED >/dev/null
fi
(cd src && npm install --no-audit --no-fund --silent && dotnet build -nologo -v q)

service postgresql start >/dev/null
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS labresult WITH (FORCE);
DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'labuser') THEN CREATE ROLE labuser LOGIN PASSWORD 'labuser'; END IF; END $$;
CREATE DATABASE labresult OWNER labuser;
SQL
PGPASSWORD=labuser psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U labuser -d labresult -f db/schema.sql -f stubs/sample-data.sql

mkdir -p run/tmp
[ -f run/nginx.pid ] && nginx -c "$ROOT/run/nginx.conf" -s quit 2>/dev/null || true
pkill -f fastcgi-mono-server4 || true
sleep 1
nohup fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9000 >run/site.log 2>&1 &
nohup fastcgi-mono-server4 --applications=/:"$ROOT/stubs/chatbot" --socket=tcp:127.0.0.1:9001 >run/chatbot.log 2>&1 &
server() {
    echo "server { listen 127.0.0.1:$1; root $2; location / { include /etc/nginx/fastcgi_params;"
    echo "  fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_param PATH_INFO \"\"; fastcgi_pass 127.0.0.1:$3; } }"
}
cat >run/nginx.conf <<CONF
user root;
pid $ROOT/run/nginx.pid;
error_log $ROOT/run/nginx-error.log;
events {}
http {
access_log off;
client_body_temp_path $ROOT/run/tmp; fastcgi_temp_path $ROOT/run/tmp; proxy_temp_path $ROOT/run/tmp; uwsgi_temp_path $ROOT/run/tmp; scgi_temp_path $ROOT/run/tmp;
$(server 8080 "$ROOT/src" 9000)
$(server 8081 "$ROOT/stubs/chatbot" 9001)
}
CONF
nginx -c "$ROOT/run/nginx.conf"
for URL in http://127.0.0.1:8080/LR/ResultPrintHome.aspx http://127.0.0.1:8081/SendLabResult.ashx; do
    for TRY in $(seq 60); do
        case "$(curl -s -o /dev/null -w '%{http_code}' $URL)" in 000|502) ;; *) break ;; esac
        sleep 2
    done
done
echo "Serving http://127.0.0.1:8080/Login.aspx"
