#!/usr/bin/env bash
# Installs what is missing, starts RabbitMQ with its management plugin, builds everything and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for pkg in mono-complete xvfb xauth x11-utils rabbitmq-server gcc curl; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

if rabbitmq-diagnostics -q ping >/dev/null 2>&1; then
  rabbitmq-plugins enable rabbitmq_management >/dev/null
else
  rabbitmq-plugins enable --offline rabbitmq_management >/dev/null
  (rabbitmq-server >/tmp/rabbitmq-server.log 2>&1 &)
fi
for i in $(seq 1 60); do
  rabbitmq-diagnostics -q check_port_connectivity >/dev/null 2>&1 && curl -sf -u guest:guest http://localhost:15672/api/overview >/dev/null && break
  sleep 2
done

gcc -shared -fPIC -o stubs/windows/libwinstubs.so stubs/windows/winstubs.c
dotnet build Torlador.sln -nologo -v q
xvfb-run -a dotnet test Torlador.sln --no-build -nologo
