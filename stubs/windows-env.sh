# Stand-in for the Windows host's environment: the variables the program reads (profiles,
# application data, temporary files, program files), as folders under $WINAPI_STANDIN_DIR.
# Source it before starting the program or its stand-ins:  . stubs/windows-env.sh
export WINAPI_STANDIN_DIR="${WINAPI_STANDIN_DIR:-$HOME/.winapi-standin}"
export USERPROFILE="$WINAPI_STANDIN_DIR/Users/${USER:-user}"
export ALLUSERSPROFILE="$WINAPI_STANDIN_DIR/Users/All Users"
export APPDATA="$USERPROFILE/Application Data"
export ProgramFiles="$WINAPI_STANDIN_DIR/Program Files"
export TEMP="${TMPDIR:-/tmp}"
mkdir -p "$USERPROFILE" "$ALLUSERSPROFILE" "$APPDATA" "$ProgramFiles"
