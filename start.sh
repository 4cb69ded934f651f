#!/usr/bin/env bash
# Builds and starts a Transportlag program with what it needs, in the background:
#   ./start.sh arkiv      archive pages on http://localhost:8081/
#   ./start.sh mockup     TSMockup bench on http://localhost:8082/, IO controller stand-in on 8084
# Each server's process id goes into run/*.pid; `kill $(cat run/*.pid)` ends them all.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/run"
mkdir -p "$run"
# The tests, already built, set TRANSPORTLAG_BUILT=1.
[ -n "${TRANSPORTLAG_BUILT:-}" ] || dotnet build "$root/Transportlag.sln" -v q -nologo >"$run/build.log" || { cat "$run/build.log"; exit 1; }

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

wait_for() {
    for _ in $(seq 1 100); do listening "$1" && return 0; sleep 0.2; done
    echo "nothing answers on port $1" >&2; exit 1
}

# The SQL Server stand-in on 1433; a new data folder gets the schema and the archive's setup rows.
start_sql() {
    listening 1433 && return 0
    local load=()
    [ -f "$run/sql/Logging.sqlite" ] || load=(--load "Logging=$root/002_TSHandler/src/DLL/TSHandler/Transportlag.sql"
        --load "Logging=$root/001_TSElektroniskArkiv/src/dk/TSElektroniskArkiv/TSElektroniskArkiv/Setup.sql")
    nohup dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 1433 "$run/sql" "${load[@]}" >"$run/sql.log" 2>&1 &
    echo $! >"$run/sql.pid"
    wait_for 1433
}

# serve NAME PORT APPDIR INDEXPAGE: fastcgi-mono-server4 on PORT+1000 behind nginx on PORT.
serve() {
    local name=$1 port=$2 dir=$3 index=$4 fcgi=$(($2 + 1000))
    listening "$port" && { echo "$name already answers on port $port"; return 0; }
    mkdir -p "$run/$name/logs" "$run/$name/tmp"
    MONO_IOMAP=all NTLM_USER_FILE="$root/stubs/SqlServer/ntlm_user_file" MONO_EVENTLOG_TYPE="local:$run/eventlog" \
        nohup fastcgi-mono-server4 /applications=/:"$dir"/ /socket=tcp:127.0.0.1:$fcgi /logfile="$run/$name/fastcgi.log" \
        >"$run/$name/fastcgi.out" 2>&1 &
    echo $! >"$run/$name-fastcgi.pid"
    cat >"$run/$name/nginx.conf" <<CONF
daemon off;
pid $run/$name/nginx.pid;
error_log $run/$name/logs/error.log;
events {}
http {
    access_log $run/$name/logs/access.log;
    client_body_temp_path $run/$name/tmp/body;
    fastcgi_temp_path $run/$name/tmp/fastcgi;
    proxy_temp_path $run/$name/tmp/proxy;
    uwsgi_temp_path $run/$name/tmp/uwsgi;
    scgi_temp_path $run/$name/tmp/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$port;
        root $dir;
        index $index;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_index $index;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
    nohup nginx -c "$run/$name/nginx.conf" -p "$run/$name/" >"$run/$name/nginx.out" 2>&1 &
    echo $! >"$run/$name-nginx.pid"
    wait_for "$fcgi"
    wait_for "$port"
    echo "$name: http://localhost:$port/$index"
}

case "${1:-}" in
    arkiv)
        start_sql
        serve arkiv 8081 "$root/001_TSElektroniskArkiv/src/dk/TSElektroniskArkiv/TSElektroniskArkiv" TSElektroniskArkiv.aspx
        ;;
    mockup)
        start_sql
        serve iocontroller 8084 "$root/stubs/TSIOController" TSIOController.asmx
        serve mockup 8082 "$root/003_TSMockup/src/TSMockup/TSMockup" TSMockup.aspx
        ;;
    *)
        echo "usage: $0 arkiv|mockup" >&2; exit 2
        ;;
esac
