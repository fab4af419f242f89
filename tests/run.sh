#!/usr/bin/env bash
# Builds SpinCycle, then runs the real exe under Mono on an Xvfb display of its own, with a
# throwaway HOME (Mono keeps HKCU under it), played by xdotool: one test for each thing a user can do with it.
set -u
cd "$(dirname "$0")/.."
dotnet build -c Release -nologo -v q SpinCycle.csproj || { echo "0 passed, 1 failed"; exit 1; }
EXE=$PWD/bin/Release/net48/SpinCycle.exe
WORK=$(mktemp -d)
n=90
while [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
Xvfb :$n -screen 0 1024x768x24 -nolisten tcp -noreset >/dev/null 2>&1 &
XVFB=$!
export DISPLAY=:$n
trap 'kill $XVFB; pkill -f "mono $EXE"; rm -rf "$WORK"' EXIT
for i in $(seq 100); do xdotool getdisplaygeometry >/dev/null 2>&1 && break; sleep 0.1; done

# starts the program with the given arguments; HOME stays as the test set it
start() {
	mono "$EXE" "$@" >>"$WORK/log" 2>&1 &
	PID=$!
}
# true once the program has ended within $1 seconds; its exit code is then in RC
ends_within() {
	for ((i = 0; i < $1 * 10; i++)); do
		if ! kill -0 $PID 2>/dev/null; then
			wait $PID
			RC=$?
			return 0
		fi
		sleep 0.1
	done
	return 1
}
ends_ok() { ends_within "${1:-30}" && [ $RC -eq 0 ]; }
# true once the screen holds many colours, that is once the saver draws
draws() {
	for i in $(seq 120); do
		[ "$(import -window root -format %k info: 2>/dev/null || echo 0)" -gt 50 ] && return 0
		kill -0 $PID 2>/dev/null || return 1
		sleep 0.5
	done
	return 1
}
keeps_running() { ! ends_within 3; }
fresh_home() { export HOME=$(mktemp -d "$WORK/home.XXXX"); }
# the settings dialog's window, once it shows
dialog() {
	for i in $(seq 120); do
		W=$(xdotool search --onlyvisible --name "SpinCycle Settings" 2>/dev/null | head -1)
		[ -n "$W" ] && sleep 1 && return 0
		sleep 0.5
	done
	return 1
}
click() { xdotool mousemove --window $W "$1" "$2" click 1; }
# true when each NAME=VALUE given is stored in HKCU\Software\SpinCycle ("" stands for an empty string)
stored() {
	local values
	values=$(cat "$HOME/.mono/registry/CurrentUser/software/spincycle/values.xml" 2>/dev/null | tr -d '\n' | sed 's/<value /\n/g; s/<\/values>//')
	for pair in "$@"; do
		local name=${pair%%=*} value=${pair#*=}
		if [ "$value" = '""' ]; then
			grep -qx "name=\"$name\"type=\"string\"/>" <<<"$values" || return 1
		else
			grep -qx "name=\"$name\"type=\"[a-z]*\">$value</value>" <<<"$values" || return 1
		fi
	done
}

passed=0
failed=0
check() {
	local name=$1
	shift
	fresh_home
	if "$@"; then
		passed=$((passed + 1))
		echo "ok - $name"
	else
		failed=$((failed + 1))
		echo "FAIL - $name"
	fi
	kill $PID 2>/dev/null
	wait $PID 2>/dev/null
}

test_saver_runs() { start /s && draws && keeps_running; }
test_saver_runs_without_argument() { start && draws && keeps_running; }
test_next_pattern_keeps_running() {
	start /s && draws &&
		xdotool mousemove 500 400 click 3 && keeps_running &&
		xdotool key BackSpace && keeps_running &&
		xdotool key Return && keeps_running
}
test_key_ends() { start /s && draws && xdotool key a && ends_ok; }
test_left_click_ends() { start /s && draws && xdotool mousemove 500 400 click 1 && ends_ok; }
test_mouse_move_ends() {
	start /s && draws || return 1
	for i in $(seq 20); do xdotool mousemove 500 $((400 + i % 2)); sleep 0.1; done
	keeps_running && xdotool mousemove 700 600 && ends_ok
}
test_preview_ends() { start /p 1234 && ends_ok; }
test_settings_ok_stores_defaults() {
	start /c && dialog && click 170 210 && ends_ok &&
		stored Def=7 APC=2 hold=4 cycle=False msg=ü font=Webdings
}
test_settings_changed_are_used() {
	# detail up to 8, cycle on, the message emptied, then OK
	start /c && dialog && click 200 20 && xdotool key Up && click 16 112 &&
		click 230 142 && xdotool key End BackSpace && click 170 210 && ends_ok &&
		stored Def=8 APC=2 hold=4 cycle=True msg='""' font=Webdings || return 1
	start /s && draws && keeps_running && xdotool key a && ends_ok || return 1
	# the dialog shows what is stored: OK alone keeps it
	start /c && dialog && click 170 210 && ends_ok && stored Def=8 cycle=True msg='""'
}
test_settings_cancel_stores_nothing() {
	start /c && dialog && click 250 210 && ends_ok && ! stored Def=7
}
test_critical_battery_ends() {
	mkdir -p "$WORK/power/BAT0"
	echo Battery >"$WORK/power/BAT0/type"
	echo 3 >"$WORK/power/BAT0/capacity"
	echo Discharging >"$WORK/power/BAT0/status"
	SPINCYCLE_POWER_SUPPLY=$WORK/power start /s && ends_ok 60
}

check "/s draws and keeps running" test_saver_runs
check "no argument runs the saver" test_saver_runs_without_argument
check "right button, Backspace and Enter keep it running" test_next_pattern_keeps_running
check "a key ends it" test_key_ends
check "a left click ends it" test_left_click_ends
check "a mouse move of more than 20 px ends it" test_mouse_move_ends
check "/p ends at once" test_preview_ends
check "/c: OK with nothing stored stores the defaults" test_settings_ok_stores_defaults
check "/c: changed settings are stored, shown and used" test_settings_changed_are_used
check "/c: Cancel stores nothing" test_settings_cancel_stores_nothing
check "a critical battery ends the saver" test_critical_battery_ends
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
