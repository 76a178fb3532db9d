#!/usr/bin/env bash
# Stand-in for Windows' adapter installation. Windows writes a Connection key for each network
# adapter it installs, and Computer.GetMacAddress reads it; on Linux nothing does. This writes that
# key for each interface of /sys/class/net but loopback into Mono's machine registry
# (MONO_REGISTRY_PATH, else Mono's default /etc/mono/registry), in Mono's own file layout.
set -euo pipefail
network="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/system/currentcontrolset/control/network/{4d36e972-e325-11ce-bfc1-08002be10318}"
for interface in /sys/class/net/*; do
    [ "$(cat "$interface/type")" = 772 ] && continue # ARPHRD_LOOPBACK
    name=${interface##*/}
    subtype=0
    if [ -e "$interface/wireless" ] || [ -e "$interface/phy80211" ]; then subtype=2; fi
    if [ ! -e "$interface/device" ]; then
        pnp="ROOT\\NET\\$name"
        subtype=1
    else
        device=$(readlink -f "$interface/device")
        case "$device" in
            */bluetooth/*) pnp="BTH\\${device##*/}" ;;
            */usb*)
                until [ -e "$device/idVendor" ]; do device=${device%/*}; done
                pnp="USB\\VID_$(cat "$device/idVendor")&PID_$(cat "$device/idProduct")\\${device##*/}" ;;
            */pci*)
                until [ -e "$device/class" ]; do device=${device%/*}; done
                pnp="PCI\\VEN_$(sed s/0x// "$device/vendor")&DEV_$(sed s/0x// "$device/device")\\${device##*/}" ;;
            *) pnp="$(basename "$(readlink -f "$device/subsystem")")\\${device##*/}" ;;
        esac
    fi
    key="$network/${name,,}/connection"
    mkdir -p "$key"
    pnp=${pnp^^}
    cat > "$key/values.xml" <<XML
<values>
<value name="PnpInstanceID" type="string">${pnp//&/&amp;}</value>
<value name="MediaSubType" type="int">$subtype</value>
</values>
XML
done
