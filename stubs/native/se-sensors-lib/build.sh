#!/bin/sh
# Stand-in for the native sensor driver se-sensors-lib: builds libse-sensors-lib.so from
# se-sensors-lib.c. Usage: build.sh [output-dir] (default: ./out). .NET finds the library for
# [DllImport("se-sensors-lib")] when libse-sensors-lib.so lies beside the program's assemblies.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-"$here/out"}
mkdir -p "$out"
${CC:-gcc} -shared -fPIC -O2 -Wall -Wextra -fvisibility=hidden -o "$out/libse-sensors-lib.so" "$here/se-sensors-lib.c"
echo "$out/libse-sensors-lib.so"
