#!/usr/bin/env bash
# Stand-ins for the company's servers, on 127.0.0.1 with their names mapped in /etc/hosts:
#   sftp.example:22       real OpenSSH (internal-sftp, password auth) for SFTPDataExchange
#   downloads.example:443 python3 HTTPS static server (self-signed cert, trusted system-wide)
# SFTP account (type it in the app's Settings page): user "teldavel", password "abcd1234".
# Remote layout (SFTP paths are relative to the user's home):
#   PackagesNextGeneration/<ID>/{PackageDescriptions.xml,Data.sqlite}   rebuilt from data/ at each start
#   Sync/<DEVICEID>/{PDAToServer,Support}                                made by "register"
#   https://downloads.example/Software/TeldaVel/Version.txt              from data/Software/
# Usage (as root, Debian 12):
#   servers.sh start | stop               both idempotent
#   servers.sh register <DEVICEID>        device folders on the server (the ID the Send page shows)
#   servers.sh make-package <DIR> [ID..]  builds local package copies DIR/<ID>/ from data/ (all IDs by default)
set -euo pipefail
HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
DATA=$HERE/data
D=${TEST_SERVERS_DIR:-/tmp/teldavel-servers}            # state: configs, pid files, logs, cert, www
U=teldavel P=abcd1234
HOSTS_LINE="127.0.0.1 sftp.example downloads.example"
CA=/usr/local/share/ca-certificates/downloads.example.crt   # must end in .crt
running() { grep -qs '^State:[^Z]*$' "/proc/$1/status"; }   # exists and is not a zombie
alive() { [ -s "$1" ] && running "$(cat "$1")"; }
user_home() { getent passwd "$U" | cut -d: -f6; }

install_tools() {
  [ -x /usr/sbin/sshd ] && [ -x /usr/bin/python3 ] && [ -x /usr/bin/openssl ] &&
  [ -x /usr/sbin/update-ca-certificates ] && [ -x /usr/bin/sqlite3 ] && return
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends \
    openssh-server openssl ca-certificates python3 sqlite3 >/dev/null
}

# Copies each package's files from data/ into $1/<ID>/, Data.sql becoming Data.sqlite.
make_package() {
  local l_dest=$1; shift
  local l_ids=("$@")
  [ ${#l_ids[@]} -gt 0 ] || l_ids=($(ls "$DATA/PackagesNextGeneration"))
  [ -x /usr/bin/sqlite3 ] || install_tools
  for l_id in "${l_ids[@]}"; do
    local l_src=$DATA/PackagesNextGeneration/$l_id
    [ -d "$l_src" ] || { echo "no package $l_id in $DATA" >&2; exit 1; }
    rm -rf "${l_dest:?}/$l_id"; mkdir -p "$l_dest/$l_id"
    cp "$l_src/PackageDescriptions.xml" "$l_dest/$l_id/"
    [ ! -f "$l_src/Data.sql" ] || /usr/bin/sqlite3 -bail "$l_dest/$l_id/Data.sqlite" < "$l_src/Data.sql"
  done
}

start() {
  install_tools
  mkdir -p "$D/www" /run/sshd                           # /run/sshd: privilege-separation dir
  grep -qxF "$HOSTS_LINE" /etc/hosts || echo "$HOSTS_LINE" >> /etc/hosts

  # --- SFTP user + tree ---
  id "$U" >/dev/null 2>&1 || useradd -m -s /bin/bash "$U"
  echo "$U:$P" | chpasswd
  H=$(user_home)
  rm -rf "$H/PackagesNextGeneration"
  make_package "$H/PackagesNextGeneration"
  mkdir -p "$H/Sync"
  chown -R "$U:$U" "$H"

  # --- sshd on 127.0.0.1:22 only, own config, no PAM ---
  ssh-keygen -A >/dev/null
  cat > "$D/sshd_config" <<EOF
ListenAddress 127.0.0.1:22
HostKey /etc/ssh/ssh_host_ed25519_key
HostKey /etc/ssh/ssh_host_ecdsa_key
HostKey /etc/ssh/ssh_host_rsa_key
PidFile $D/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers $U
Subsystem sftp internal-sftp
EOF
  if ! alive "$D/sshd.pid"; then
    /usr/sbin/sshd -t -f "$D/sshd_config"
    /usr/sbin/sshd -f "$D/sshd_config" -E "$D/sshd.log"   # daemonizes; pid file appears once bound
    for _ in $(seq 50); do alive "$D/sshd.pid" && break; sleep 0.1; done
    alive "$D/sshd.pid" || { cat "$D/sshd.log"; echo "sshd failed (port 22 busy?)" >&2; exit 1; }
  fi

  # --- self-signed cert for downloads.example, trusted system-wide ---
  [ -s "$D/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=downloads.example \
      -addext subjectAltName=DNS:downloads.example -keyout "$D/key.pem" -out "$D/cert.pem" 2>/dev/null
  cmp -s "$D/cert.pem" "$CA" || { cp "$D/cert.pem" "$CA"; update-ca-certificates >/dev/null 2>&1; }

  # --- HTTPS static server on 127.0.0.1:443 ---
  rm -rf "$D/www/Software"; cp -r "$DATA/Software" "$D/www/"
  if ! alive "$D/https.pid"; then
    setsid /usr/bin/python3 -c '
import functools, http.server as h, ssl, sys
s = h.ThreadingHTTPServer(("127.0.0.1", 443), functools.partial(h.SimpleHTTPRequestHandler, directory=sys.argv[1]))
c = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER); c.load_cert_chain(sys.argv[2], sys.argv[3])
s.socket = c.wrap_socket(s.socket, server_side=True); s.serve_forever()' \
      "$D/www" "$D/cert.pem" "$D/key.pem" >>"$D/https.log" 2>&1 < /dev/null &
    echo $! > "$D/https.pid"
  fi
  # readiness + end-to-end check (hosts entry, CA trust, server) with the system python
  for i in $(seq 50); do
    /usr/bin/python3 -c 'import urllib.request as u; u.urlopen("https://downloads.example/Software/TeldaVel/Version.txt", timeout=2).read()' 2>/dev/null && break
    alive "$D/https.pid" && [ "$i" -lt 50 ] || { cat "$D/https.log"; echo "https server failed (port 443 busy?)" >&2; exit 1; }
    sleep 0.2
  done
}

stop() {
  for f in "$D/sshd.pid" "$D/https.pid"; do
    if alive "$f"; then p=$(cat "$f"); kill "$p"; for _ in $(seq 50); do running "$p" || break; sleep 0.1; done; fi
    rm -f "$f"
  done
  # /etc/hosts may be a bind mount (containers): rewrite in place instead of sed -i
  if grep -qxF "$HOSTS_LINE" /etc/hosts; then
    grep -vxF "$HOSTS_LINE" /etc/hosts > "$D/hosts.tmp" || true
    cat "$D/hosts.tmp" > /etc/hosts; rm -f "$D/hosts.tmp"
  fi
}

# Sync/<ID>/PDAToServer and Sync/<ID>/Support: the app makes only the last level itself
# (Data, Pictures, DataBaseFiles) and CreateDirectory is not recursive.
register() {
  local l_id
  l_id=$(echo "${1:?usage: $0 register <DEVICEID>}" | tr '[:lower:]' '[:upper:]')
  id "$U" >/dev/null 2>&1 || { echo "start the servers first" >&2; exit 1; }
  H=$(user_home)
  mkdir -p "$H/Sync/$l_id/PDAToServer" "$H/Sync/$l_id/Support"
  chown -R "$U:$U" "$H/Sync"
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  register) register "${2:-}" ;;
  make-package) shift; make_package "${1:?usage: $0 make-package <DIR> [ID..]}" "${@:2}" ;;
  *) echo "usage: $0 start|stop|register <DEVICEID>|make-package <DIR> [ID..]" >&2; exit 2 ;;
esac
