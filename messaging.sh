#!/usr/bin/env bash
# Builds, tests and runs the messaging library and its service on this machine.
#   ./messaging.sh test             installs what is missing, starts the servers, runs the tests
#   ./messaging.sh start            the same servers, then the message service in the foreground
#   ./messaging.sh example ARGS...  the example program against the same servers (README.md)
#   ./messaging.sh servers          the servers alone
# Servers (all on 127.0.0.1, state under .run/): MariaDB on 3307 with the schema loaded, the SMTP
# server on 2525 (mail lands in .run/mailbox/new), the stand-ins of stubs/Servers on 5080.
set -euo pipefail
cd "$(dirname "$0")"
top=$PWD
run=$top/.run
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
  local missing=()
  command -v mono >/dev/null || missing+=(mono-complete)
  command -v mariadbd >/dev/null || missing+=(mariadb-server)
  /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || missing+=(python3-aiosmtpd)
  command -v openssl >/dev/null || missing+=(openssl)
  if ((${#missing[@]})); then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
  fi
}

wait_port() {
  for _ in $(seq 1 120); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done
  echo "nothing answers on port $1" >&2; return 1
}

servers() {
  mkdir -p "$run/mailbox/"{tmp,new,cur} "$run/CertificateIOS"
  if ! (exec 3<>/dev/tcp/127.0.0.1/3307) 2>/dev/null; then
    [ -d "$run/mariadb/mysql" ] || mariadb-install-db --user=root --datadir="$run/mariadb" >/dev/null 2>&1
    mariadbd --user=root --datadir="$run/mariadb" --socket="$run/mariadb.sock" --port=3307 \
      --bind-address=127.0.0.1 >"$run/mariadb.log" 2>&1 &
    wait_port 3307
  fi
  # The tests start from a fresh schema; the service and the example keep the log they find.
  if [ "${1:-}" = fresh ] || ! mariadb --socket="$run/mariadb.sock" -uroot -e 'USE WMMessaging' 2>/dev/null; then
    mariadb --socket="$run/mariadb.sock" -uroot <src/Schema/WMMessaging.sql
  fi
  if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mailbox" \
      >"$run/smtp.log" 2>&1 &
    wait_port 2525
  fi
  # The APNs key: made here, never committed; Notification reads it as CertificateIOS\0.p8.
  [ -f "$run/CertificateIOS/0.p8" ] ||
    openssl genpkey -algorithm EC -pkeyopt ec_paramgen_curve:P-256 -out "$run/CertificateIOS/0.p8"
  if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
    dotnet build -v q -nologo stubs/Servers >/dev/null
    dotnet stubs/Servers/bin/Debug/net10.0/StubServers.dll 5080 "$run/CertificateIOS/0.p8" \
      >"$run/stubservers.log" 2>&1 &
    wait_port 5080
  fi
}

# Lays the key, and the folders Mail and Notification write their logs to, beside a built program.
prepare() {
  mkdir -p "$1/CertificateIOS" "$1/D:/WindowsServices/Scheduler_log/Batch1" "$1/ErrorLog"
  cp "$run/CertificateIOS/0.p8" "$1/CertificateIOS/0.p8"
}

case "${1:-}" in
  test)
    install; servers fresh
    dotnet build -v q -nologo tests
    out=tests/bin/Debug/net48
    prepare "$top/$out"
    cd "$out" && dotnet test "$top/tests" --no-build -v q --logger "console;verbosity=normal" ;;
  start)
    install; servers
    dotnet build -v q -nologo src
    out=src/bin/Debug/net48
    prepare "$top/$out"
    cd "$out" && exec mono Bralerio.AppServices.Messaging.exe ;;
  example)
    shift; install; servers
    dotnet build -v q -nologo examples >/dev/null
    out=examples/bin/Debug/net48
    prepare "$top/$out"
    cd "$out" && exec mono MessagingExample.exe "$@" ;;
  servers)
    install; servers ;;
  *)
    sed -n '2,9p' "$0"; exit 2 ;;
esac
