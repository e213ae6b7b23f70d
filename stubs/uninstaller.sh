#!/bin/sh
# Stand-in for an app's own uninstaller: prints its own path and its arguments on one line.
printf '%s\n' "$0 $*"
exit 0
