#!/usr/bin/env bash
# Starts PackageManager.exe under Mono in a folder that stands for the device's drive (default: ./drive),
# laid out with the mailbox inbox, the data folder and PackageUtility.exe in the wireless folder.
# Under Mono a Windows path is a name in the current folder; a program is looked up under its whole
# Windows name and run from the same path with slashes, so PackageUtility.exe stands in both places.
set -euo pipefail
bin="$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48"
mkdir -p "${1:-drive}"
cd "${1:-drive}"
mkdir -p 'c:\viper\MailBox\Inbox' 'c:\viper\data' c:/viper/Wireless
install -m 755 "$bin/PackageUtility.exe" 'c:\viper\Wireless\PackageUtility.exe'
install -m 755 "$bin/PackageUtility.exe" c:/viper/Wireless/PackageUtility.exe
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$bin/PackageManager.exe"
fi
exec xvfb-run -a mono "$bin/PackageManager.exe"
