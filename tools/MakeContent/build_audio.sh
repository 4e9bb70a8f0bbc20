#!/bin/sh
# Rebuilds the silent placeholder sounds in 002_ProjectOne/Content/Audio with dotnet-mgcb 3.8.3:
# SE and BGS "missing" (Cache plays it for any sound effect it cannot find) as SoundEffect .xnb,
# BGM "Theme" and ME "Fanfare" (named by the database) as Song .xnb with their .ogg.
# Needs sox and ffmpeg (apt-get install sox ffmpeg): the audio processors call mgcb-ffmpeg and
# mgcb-ffprobe, which are not on the package feed, so they are linked to the system ffmpeg.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/../../002_ProjectOne/Content/Audio"
tools=${MGCB_TOOLS:-/tmp/mgcb-tools}
[ -x "$tools/mgcb" ] || dotnet tool install --tool-path "$tools" dotnet-mgcb --version 3.8.3
work=$(mktemp -d)
mkdir "$work/bin"
ln -s "$(command -v ffmpeg)" "$work/bin/mgcb-ffmpeg"
ln -s "$(command -v ffprobe)" "$work/bin/mgcb-ffprobe"
cp "$here/Audio/Audio.mgcb" "$work"
cd "$work"
sox -D -n -r 22050 -c 1 -b 16 silence.wav trim 0.0 0.25
sox -D -n -r 44100 -c 2 silence.ogg trim 0.0 1.0
PATH="$work/bin:$PATH" "$tools/mgcb" /@:Audio.mgcb
mkdir -p "$out"
cp -r out/* "$out"
rm -rf "$work"
echo "audio written to $out"
