#!/bin/bash
# Points the outside hostnames named in hosts.txt ("hostname=http-port", one a line) at this
# machine, where the stand-ins in stubs/StandIns listen on http://127.0.0.1:<port>/:
#  1. "127.0.0.1 hostname" lines in /etc/hosts;
#  2. a local CA and one certificate for all the names (kept in /var/lib/backend-stubs);
#  3. nginx on 127.0.0.1:443 (that certificate) and 127.0.0.1:80 proxying each host to its port;
#  4. the CA trusted by the system and by Mono (cert-sync).
# Run as root; running it again only adds what is missing.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=/var/lib/backend-stubs
conf=/etc/nginx/conf.d/backend-stubs.conf
mkdir -p "$dir"

pairs=$(sed 's/[[:space:]]//g' "$here/hosts.txt" | grep -E '^[A-Za-z0-9.-]+=[0-9]+$' || true)
names=$(for p in $pairs; do echo "${p%%=*}"; done | sort -u)

# 1. hosts file
for n in $names; do
  awk -v n="$n" '$1=="127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == n) f = 1 } END { exit !f }' /etc/hosts \
    || echo "127.0.0.1 $n" >> /etc/hosts
done

# 2. CA (made once) and a certificate for the current names (remade when the names change)
if [ ! -s "$dir/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=backend-stubs local CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
fi
if [ ! -s "$dir/hosts.crt" ] || [ "$(cat "$dir/names" 2>/dev/null)" != "$names" ]; then
  san=$(for n in $names; do printf 'DNS:%s,' "$n"; done); san=${san%,}
  openssl req -newkey rsa:2048 -nodes -subj "/CN=backend-stubs" -keyout "$dir/hosts.key" -out "$dir/hosts.csr" 2>/dev/null
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "$san" > "$dir/hosts.ext"
  openssl x509 -req -in "$dir/hosts.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial \
    -days 825 -sha256 -extfile "$dir/hosts.ext" -out "$dir/hosts.crt" 2>/dev/null
  echo "$names" > "$dir/names"
fi

# 3. nginx: one server per host on 127.0.0.1:443 (https) and 127.0.0.1:80 (http)
{
  echo "# Written by stubs/hosts/up.sh: outside hosts -> stand-ins on this machine."
  # Mono sends a POST without a body with no Content-Length, which HttpListener refuses (411).
  echo 'map $proxy_internal_body_length $backend_stubs_length { "" 0; default $proxy_internal_body_length; }'
  for p in $pairs; do
    n=${p%%=*}; port=${p#*=}
    cat <<CONF
server {
    listen 127.0.0.1:443 ssl;
    listen 127.0.0.1:80;
    server_name $n;
    ssl_certificate $dir/hosts.crt;
    ssl_certificate_key $dir/hosts.key;
    # The program sets ServicePointManager.SecurityProtocol to TLS 1.0 in places; OpenSSL 3 takes it only at level 0.
    ssl_ciphers DEFAULT:@SECLEVEL=0;
    location / {
        proxy_pass http://127.0.0.1:$port;
        # HttpListener answers only to the Host of its prefix; the outside name goes on in X-Forwarded-Host.
        proxy_set_header Host 127.0.0.1:$port;
        proxy_set_header X-Forwarded-Host \$host;
        proxy_set_header Content-Length \$backend_stubs_length;
    }
}
CONF
  done
} > "$conf"
nginx -t -q
if [ -s /run/nginx.pid ] && kill -0 "$(cat /run/nginx.pid)" 2>/dev/null; then nginx -s reload 2>/dev/null; else nginx; fi

# 4. trust the CA: system store (ca-certificates-mono's hook runs cert-sync too) and Mono's store
if ! cmp -s "$dir/ca.crt" /usr/local/share/ca-certificates/backend-stubs-ca.crt; then
  cp "$dir/ca.crt" /usr/local/share/ca-certificates/backend-stubs-ca.crt
  update-ca-certificates >/dev/null 2>&1 || true
fi
cert-sync --quiet "$dir/ca.crt" >/dev/null
echo "up.sh: $(echo $names | wc -w) host(s) pointed at 127.0.0.1"
