#!/usr/bin/env bash
# Builds the kernel32 stand-in and puts it where Mono finds it for DllImport "kernel32".
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o /usr/local/lib/libkernel32.so kernel32.c
ldconfig
