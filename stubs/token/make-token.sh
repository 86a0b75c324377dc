#!/usr/bin/env bash
# Stand-in for the USB token (outside hardware): a fresh SoftHSM2 token that the program's
# Windows driver names load under mono, through symlinks found on LD_LIBRARY_PATH.
#
# Usage: bash stubs/token/make-token.sh DIR [PIN]
#   DIR  folder to create the token in (its softhsm2.conf, tokens/ and lib/ are replaced)
#   PIN  user PIN (default 12345678, the program's default PIN); the SO PIN is 87654321
#
# Then export the two lines it prints:
#   SOFTHSM2_CONF=DIR/softhsm2.conf
#   LD_LIBRARY_PATH=DIR/lib:$LD_LIBRARY_PATH
# dlopen() of a name without '/' (such as C:\Windows\SysWOW64\eps2003csp11v2.dll) searches
# LD_LIBRARY_PATH, so the driver paths reach SoftHSM unchanged.
set -euo pipefail

if [ $# -lt 1 ] || [ $# -gt 2 ]; then
    echo "usage: $0 DIR [PIN]" >&2
    exit 2
fi

module=/usr/lib/softhsm/libsofthsm2.so
if [ ! -e "$module" ]; then
    echo "$module not found: apt-get install softhsm2" >&2
    exit 1
fi

mkdir -p "$1"
dir=$(cd "$1" && pwd)
pin=${2:-12345678}

rm -rf "$dir/tokens" "$dir/lib"
mkdir -p "$dir/tokens" "$dir/lib"
cat > "$dir/softhsm2.conf" <<CONF
directories.tokendir = $dir/tokens
objectstore.backend = file
log.level = ERROR
slots.removable = false
CONF

SOFTHSM2_CONF="$dir/softhsm2.conf" softhsm2-util --init-token --free \
    --label "IxbeVik Token" --so-pin 87654321 --pin "$pin" >/dev/null

for name in \
    'C:\Windows\System32\SignatureP11.dll' \
    'C:\Windows\System32\CryptoIDA_pkcs11.dll' \
    'C:\Windows\System32\eps2003csp11v2.dll' \
    'C:\Windows\System32\InnaITPKCS11Driver.dll' \
    'C:\Windows\System32\eToken.dll' \
    'C:\Windows\SysWOW64\SignatureP11.dll' \
    'C:\Windows\SysWOW64\CryptoIDA_pkcs11.dll' \
    'C:\Windows\SysWOW64\eps2003csp11v2.dll' \
    'C:\Windows\SysWOW64\InnaITPKCS11Driver.dll' \
    'C:\Windows\SysWOW64\eToken.dll'
do
    ln -s "$module" "$dir/lib/$name"
done

echo "SOFTHSM2_CONF=$dir/softhsm2.conf"
echo "LD_LIBRARY_PATH=$dir/lib:\$LD_LIBRARY_PATH"
