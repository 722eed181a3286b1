#!/bin/bash
# Stand-in launcher of a helper program stand-in: runs the program beside it that has this file's name without
# ".exe", under that name, in this same process.
program="${0%.exe}"
exec -a "$(basename "$program")" "$program" "$@"
