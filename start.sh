#!/usr/bin/env bash
# Builds and starts a Transportlag program with what it needs, in the background:
#   ./start.sh arkiv      archive pages on http://localhost:8081/
#   ./start.sh mockup     TSMockup bench on http://localhost:8082/, IO controller stand-in on 8084
#   ./start.sh sendcontroller  TSSendController on http://localhost:8083/, with LDAP (3890) and OCSP (8889)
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
    [ -f "$run/sql/Logging.sqlite" ] || load=(--load "Logging=$root/src/DLL/TSHandler/Transportlag.sql"
        --load "Logging=$root/src/dk/TSElektroniskArkiv/TSElektroniskArkiv/Setup.sql")
    nohup dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 1433 "$run/sql" "${load[@]}" >"$run/sql.log" 2>&1 &
    echo $! >"$run/sql.pid"
    wait_for 1433
}

# Test PKI in run/pki: a CA, endpoint (serial 1001), revoked endpoint (1002, revoked) and client (1003)
# certificates with the OCSP responder in their AIA; the client certificate goes into Mono's
# LocalMachine My store and the CA into its trusted store.
# issue NAME SERIAL CN STATUS REVOKED-AT: the subject is CN + SERIALNUMBER=CVR:12345678-FID:SERIAL, O, C.
issue() {
    local subject="/C=DK/O=Transportlag Test/CN=$3+serialNumber=CVR:12345678-FID:$2"
    openssl req -new -newkey rsa:2048 -nodes -keyout "$pki/$1.key" -multivalue-rdn -subj "$subject" -out "$pki/$1.csr" 2>/dev/null
    printf 'authorityInfoAccess=OCSP;URI:http://localhost:8889/\n' >"$pki/ext.cnf"
    openssl x509 -req -in "$pki/$1.csr" -CA "$pki/ca.pem" -CAkey "$pki/ca.key" -set_serial "0x$2" -days 3650 \
        -extfile "$pki/ext.cnf" -out "$pki/$1.pem" 2>/dev/null
    openssl x509 -in "$pki/$1.pem" -outform der -out "$pki/$1.cer"
    printf '%s\t%s\t%s\t%s\tunknown\t%s\n' "$4" 361231000000Z "$5" "$2" "$subject" >>"$pki/index.txt"
}

start_pki() {
    pki="$run/pki"
    if [ ! -f "$pki/index.txt" ]; then
        mkdir -p "$pki"
        openssl req -x509 -newkey rsa:2048 -nodes -keyout "$pki/ca.key" -out "$pki/ca.pem" -days 3650 \
            -subj "/C=DK/O=Transportlag Test/CN=Transportlag Test CA" 2>/dev/null
        openssl x509 -in "$pki/ca.pem" -outform der -out "$pki/ca.cer"
        issue endpoint 1001 "Transportlag Test Endpoint" V ""
        issue revoked 1002 "Transportlag Revoked Endpoint" R 261201000000Z
        issue client 1003 "Transportlag Test Client" V ""
    fi
    # this PKI's certificates replace the test certificates of any earlier one in Mono's machine stores
    # (none at all, or no My store yet, on a machine where this never ran)
    { grep -l "Transportlag Test" /usr/share/.mono/certs/{Trust,My}/*.cer 2>/dev/null || true; } | xargs -r rm -f
    certmgr -add -c -m Trust "$pki/ca.cer" >/dev/null
    # Mono's BTLS (Verify, validOnly finds) reads trusted roots from new-certs, named by subject hash
    mkdir -p /usr/share/.mono/new-certs/Trust
    cp "$pki/ca.pem" "/usr/share/.mono/new-certs/Trust/$(openssl x509 -subject_hash -noout -in "$pki/ca.pem").0"
    certmgr -add -c -m My "$pki/client.cer" >/dev/null
    # a connection that sends nothing stalls openssl's responder (-timeout ends it), so no port probe here
    if ! { [ -f "$run/ocsp.pid" ] && kill -0 "$(cat "$run/ocsp.pid")" 2>/dev/null; }; then
        nohup openssl ocsp -index "$pki/index.txt" -port 8889 -timeout 5 -rsigner "$pki/ca.pem" -rkey "$pki/ca.key" -CA "$pki/ca.pem" \
            >"$run/ocsp.log" 2>&1 &
        echo $! >"$run/ocsp.pid"
        for _ in $(seq 1 50); do grep -q "waiting for OCSP" "$run/ocsp.log" && break; sleep 0.2; done
    fi
}

# Debian's slapd on 3890 with the endpoint certificates, each under its subject as DN.
start_ldap() {
    listening 3890 && return 0
    local ldap="$run/ldap"
    mkdir -p "$ldap/db"
    cat >"$ldap/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "c=DK"
rootdn "cn=admin,c=DK"
directory $ldap/db
CONF
    if [ ! -f "$ldap/db/data.mdb" ]; then
        { printf 'dn: c=DK\nobjectClass: country\nc: DK\n\ndn: o=Transportlag Test,c=DK\nobjectClass: organization\no: Transportlag Test\n\n'
          for entry in "endpoint:Transportlag Test Endpoint:1001" "revoked:Transportlag Revoked Endpoint:1002"; do
              IFS=: read -r name cn serial <<<"$entry"
              sn="CVR:12345678-FID:$serial"
              printf 'dn: cn=%s+serialNumber=%s,o=Transportlag Test,c=DK\nobjectClass: device\nobjectClass: strongAuthenticationUser\n' "$cn" "$sn"
              printf 'cn: %s\nserialNumber: %s\nuserCertificate;binary:< file://%s\n\n' "$cn" "$sn" "$pki/$name.cer"
          done; } >"$ldap/entries.ldif"
        slapadd -f "$ldap/slapd.conf" -l "$ldap/entries.ldif" >"$ldap/slapadd.log" 2>&1
    fi
    nohup slapd -d 0 -f "$ldap/slapd.conf" -h ldap://127.0.0.1:3890/ >"$run/ldap.log" 2>&1 &
    echo $! >"$run/ldap.pid"
    wait_for 3890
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
        serve arkiv 8081 "$root/src/dk/TSElektroniskArkiv/TSElektroniskArkiv" TSElektroniskArkiv.aspx
        ;;
    mockup)
        start_sql
        serve iocontroller 8084 "$root/stubs/TSIOController" TSIOController.asmx
        serve mockup 8082 "$root/src/TSMockup/TSMockup" TSMockup.aspx
        ;;
    sendcontroller)
        start_pki
        start_ldap
        serve sendcontroller 8083 "$root/src/Transportlag/TSSendController/TSSendController" TSSendController.asmx
        ;;
    *)
        echo "usage: $0 arkiv|mockup|sendcontroller" >&2; exit 2
        ;;
esac
