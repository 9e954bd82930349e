#!/usr/bin/env bash
# Stand-in for Windows' own list of serial ports: writes PORT under HKLM\HARDWARE\DEVICEMAP\SERIALCOMM
# in Mono's registry, so the program's port list (SearchPort.ListActSerPort) shows it.
# usage: stubs/serialcomm.sh PORT    e.g. stubs/serialcomm.sh /tmp/dx100-app
set -euo pipefail
[ $# -eq 1 ] || { echo "usage: $0 PORT" >&2; exit 2; }
dir=/etc/mono/registry/LocalMachine/hardware/devicemap/serialcomm
mkdir -p "$dir"
[ -f "$dir/values.xml" ] || printf '<values>\n</values>\n' > "$dir/values.xml"
grep -qF ">$1</value>" "$dir/values.xml" ||
  sed -i "s|</values>|<value name=\"$1\"\ntype=\"string\">$1</value>\n</values>|" "$dir/values.xml"
