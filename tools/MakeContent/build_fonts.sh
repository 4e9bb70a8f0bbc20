#!/bin/sh
# Rebuilds the SpriteFont .xnb files in 002_ProjectOne/Content/Graphics/Font from Fonts/*.spritefont
# with dotnet-mgcb 3.8.3 (DejaVu fonts from fonts-dejavu-core). The number font is built once and
# saved under the nine names Globals.LoadInitialTextures asks for, with its character codes moved
# 16 down: GameplayMessage draws damage text shifted by -16, so '0' (48) is looked up as 32.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/../../002_ProjectOne/Content/Graphics/Font"
tools=${MGCB_TOOLS:-/tmp/mgcb-tools}
[ -x "$tools/mgcb" ] || dotnet tool install --tool-path "$tools" dotnet-mgcb --version 3.8.3
work=$(mktemp -d)
cp "$here"/Fonts/*.spritefont "$here"/Fonts/*.mgcb "$work"
cd "$work"
"$tools/mgcb" /@:Fonts.mgcb
"$tools/mgcb" /@:Numbers.mgcb
mkdir -p "$out"
cp out/*.xnb "$out"
python3 - out_numbers/Number.xnb "$out" <<'EOF'
import struct, sys
data = bytearray(open(sys.argv[1], 'rb').read())
assert data[:4] == b'XNBd' and data[5] == 0, 'expected an uncompressed DesktopGL XNB'
pos = 10
def uleb():
    global pos
    v = s = 0
    while True:
        b = data[pos]; pos += 1
        v |= (b & 0x7F) << s; s += 7
        if b < 0x80: return v
def skip_string():
    global pos
    n = uleb(); pos += n
for _ in range(uleb()):          # type readers: name, version
    skip_string(); pos += 4
uleb(); uleb()                    # shared resources, SpriteFont reader id
uleb()                            # Texture2D reader id
fmt, w, h, levels = struct.unpack_from('<iIII', data, pos); pos += 16
for _ in range(levels):
    size, = struct.unpack_from('<I', data, pos); pos += 4 + size
for _ in range(2):                # glyph and cropping rectangles
    uleb(); n, = struct.unpack_from('<i', data, pos); pos += 4 + 16 * n
uleb(); n, = struct.unpack_from('<i', data, pos); pos += 4
for i in range(n):                # characters (ASCII, one UTF-8 byte each)
    assert 32 <= data[pos + i] < 127, "ASCII expected"
    data[pos + i] -= 16
pos += n + 4 + 4                  # line spacing, spacing
uleb(); k, = struct.unpack_from('<i', data, pos); pos += 4 + 12 * k
if data[pos]:                     # default character
    data[pos + 1] -= 16
for name in ['Number_minus', 'Number_plus', 'MP_Number_minus', 'MP_Number_plus', 'GoldNumber',
             'Number_minus_critical', 'Number_plus_critical', 'MP_Number_minus_critical', 'MP_Number_plus_critical']:
    open(sys.argv[2] + '/' + name + '.xnb', 'wb').write(data)
EOF
rm -rf "$work"
echo "fonts written to $out"
