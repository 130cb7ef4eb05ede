#!/bin/sh
# Stand-in for the user's ICA launch script (/linuxicascriptpath). It gets the bare name of the saved .ica
# file, which lies in ICA_DOWNLOAD_PATH (the folder given as /linuxicadownloadpath; $HOME/Downloads when
# that is unset), starts the session client stand-in (stubs/wfica) on it, as a process named wfica, and
# returns while the session runs.
bin="$(dirname "$0")/wfica/bin"
"$bin/wfica" "$bin/wfica.exe" "${ICA_DOWNLOAD_PATH:-$HOME/Downloads}/$1" &
