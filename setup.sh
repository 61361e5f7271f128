#!/usr/bin/env bash
# Instala lo que el programa necesita aquí (Mono, Xvfb, CUPS con cups-pdf) y agrega la impresora TICKET.
# Se corre como root; se puede correr otra vez.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb xauth \
    cups cups-client printer-driver-cups-pdf fonts-dejavu-core poppler-utils
cp stubs/fonts.conf /etc/fonts/local.conf
pgrep -x cupsd > /dev/null || /usr/sbin/cupsd
lpadmin -p TICKET -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd
