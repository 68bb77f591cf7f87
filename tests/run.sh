#!/bin/bash
# Builds the program and the stand-ins of stubs/, then runs addpath.exe end to end
# under Mono, each run inside `unshare -n`. Start it under xvfb-run -a (README).
R=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$R/src" -nologo -v q && gcc -shared -fPIC -o "$R/stubs/libTapu.so" "$R/stubs/Tapu.c" || exit 1
export PATH=$R/stubs:$PATH LD_LIBRARY_PATH=$R/stubs
T=$(mktemp -d) pass=0 fail=0 n=0
trap 'rm -rf "$T"' EXIT
ok() { if [ $? = 0 ]; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
# home VALUE: a new HOME whose Mono registry holds VALUE as the user's PATH ("-": no PATH value)
home() {
  export HOME=$T/home$((++n)); reg=$HOME/.mono/registry/CurrentUser/environment/values.xml
  mkdir -p "${reg%/*}"; [ "$1" = - ] && echo '<values/>' > "$reg" ||
    echo "<values><value name=\"PATH\" type=\"string\">$1</value></values>" > "$reg"
}
path() { grep -o 'type="string">[^<]*' "$reg" | cut -d'>' -f2; }
# run DIR [ARG] [box]: the program in DIR, with a tap device named $tap; box: press the message box's OK
run() {
  mkdir -p "$1"; box=
  (cd "$1" && exec unshare -n sh -c 'ip link set lo up; if [ "$1" ]; then ip tuntap add dev "$1" mode tap; fi
    exec timeout 60 mono "$0" $2' "$R/src/bin/Debug/net48/addpath.exe" "$tap" "$2") > "$T/out" 2>&1 &
  local p=$! w
  if [ "$3" ] && w=$(timeout 30 xdotool search --sync --limit 1 --onlyvisible --name '^OK$'); then
    box=1; xdotool mousemove --window "$w" 10 10 click 1
  fi
  wait $p
}

G=$T/Game; home 'C:\x'; run "$G"
grep -qxF "Tapu: install $G\\resources\\dll" "$T/out" && [ "$(path)" = 'C:\x' ]; ok "install from a Latin folder"
tap=TAP0 run "$G"; ! grep -q Tapu "$T/out"; ok "a TAP adapter: no driver call"
tap=tap0 run "$G"; grep -q 'Tapu: install' "$T/out"; ok "a tap adapter: install (case-sensitive)"
run "$G" /uninstall; grep -qxF "Tapu: uninstall $G\\resources\\dll" "$T/out"; ok "/uninstall"
run "$G" /UNINSTALL; grep -q 'Tapu: install' "$T/out"; ok "/UNINSTALL takes the install path"

C=$T/Игра; run "$C" '' box && [ "$box" ] && grep -qF 'cmd /ctaskkill /f /im ' "$T/out" && ! grep -q Tapu "$T/out" &&
  [ "$(path)" = "C:\\x;$C\\resources\\dll" ]; ok "a Cyrillic folder is added to PATH, then the box ends the program"
run "$C" && grep -q 'Tapu: install' "$T/out" && [ "$(path)" = "C:\\x;$C\\resources\\dll" ]; ok "second run: PATH kept, driver step"
home 'C:\x'; run "$T/Ё" '' box && [ "$(path)" = "C:\\x;$T/Ё\\resources\\dll" ]; ok "Ё alone is Cyrillic"
home -; run "$G"; grep -q 'Tapu: install' "$T/out" && [ -z "$(path)" ]; ok "no PATH value: PATH left alone, driver step"

echo "$pass passed, $fail failed"
[ $fail = 0 ]
