#!/usr/bin/env bash
# Builds both programs, then runs each job as a user would on a private Xvfb display: xdotool
# finds windows, clicks buttons and presses keys, import grabs windows to read pixels, and
# tesseract reads the message boxes. Camera frames are made on the fly with convert.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
demo=$root/001_ARTagBasicDemoCSharp/bin/Debug/net48
gltest=$root/002_OpenGLTest/bin/Debug/net48
for project in 001_ARTagBasicDemoCSharp/ARTagBasicDemoCSharp.csproj 002_OpenGLTest/OpenGLTest.csproj; do
    dotnet build "$root/$project" -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
done

tmp=$(mktemp -d)
pids=()
Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$tmp/display" 2>/dev/null &
xvfb=$!
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null; done
    kill "$xvfb" 2>/dev/null
    rm -rf "$tmp"
}
trap cleanup EXIT
for _ in $(seq 50); do [ -s "$tmp/display" ] && break; sleep 0.2; done
export DISPLAY=:$(cat "$tmp/display")

passed=0 failed=0
result() { # name, then the command that checks it
    local name=$1; shift
    if "$@"; then passed=$((passed + 1)); echo "PASS $name"; else failed=$((failed + 1)); echo "FAIL $name"; fi
}

# start DIR EXE [VAR=VALUE...]: runs the program with DIR as working directory.
start() {
    local dir=$1 exe=$2; shift 2
    (cd "$dir" && exec env "$@" mono "$exe" >>"$tmp/mono.log" 2>&1) &
    pid=$!
    pids+=("$pid")
}

stop() { # ends the program last started, and waits until its windows are gone
    kill "$pid" 2>/dev/null
    wait "$pid" 2>/dev/null
    gone OK
}

gone() { # waits up to 10 s until no visible window has this exact title
    for _ in $(seq 50); do xdotool search --onlyvisible --name "^$1\$" >/dev/null || return 0; sleep 0.2; done
    return 1
}

window() { # prints the id of the visible window with this exact title, waiting up to 20 s
    for _ in $(seq 100); do
        xdotool search --onlyvisible --name "^$1\$" 2>/dev/null | tail -n 1 | grep . && return 0
        sleep 0.2
    done
    return 1
}

click() { # clicks the button with this text
    local button
    button=$(window "$1") && xdotool mousemove --window "$button" 10 10 click 1
}

box_text() { # reads the screen once a message box (its OK button) shows
    window OK >/dev/null && import -window root -resize 300% "$tmp/screen.png" &&
        tesseract "$tmp/screen.png" - 2>/dev/null | tr '\n' ' '
}

pixel() { # WINDOW X Y: prints the pixel's "r g b"
    import -window "$1" "$tmp/window.png" 2>/dev/null &&
        convert "$tmp/window.png" -format "%[fx:int(255*p{$2,$3}.r)] %[fx:int(255*p{$2,$3}.g)] %[fx:int(255*p{$2,$3}.b)]" info:
}

is() { # R G B COLOUR: whether the pixel is of that colour
    case $4 in
        red) [ "$1" -gt 200 ] && [ "$2" -lt 60 ] && [ "$3" -lt 60 ] ;;
        green) [ "$2" -gt 200 ] && [ "$1" -lt 60 ] && [ "$3" -lt 60 ] ;;
        black) [ "$1" -lt 60 ] && [ "$2" -lt 60 ] && [ "$3" -lt 60 ] ;;
        white) [ "$1" -gt 200 ] && [ "$2" -gt 200 ] && [ "$3" -gt 200 ] ;;
        grey) [ "$1" -gt 140 ] && [ "$1" -lt 160 ] && [ "$2" -gt 140 ] && [ "$2" -lt 160 ] && [ "$3" -gt 140 ] && [ "$3" -lt 160 ] ;;
    esac
}

shows() { # WINDOW X Y COLOUR: waits up to 10 s for the pixel to take that colour
    for _ in $(seq 50); do
        is $(pixel "$1" "$2" "$3") "$4" && return 0
        sleep 0.2
    done
    echo "  pixel $2,$3 of window $1 is $(pixel "$1" "$2" "$3"), not $4"
    return 1
}

frame() { # LEFT TOP: a 320x240 white camera frame with a 150 pixel black square there
    local draw=""
    [ $# -eq 2 ] && draw="rectangle $1,$2 $(($1 + 149)),$(($2 + 149))"
    convert -size 320x240 xc:white -fill black -draw "$draw" -depth 8 "ppm:$tmp/next.ppm" &&
        mv "$tmp/next.ppm" "$tmp/camera.ppm"
}

# Demo: with no camera, Start Demo says so, and after OK it can be clicked again.
no_camera() {
    start "$demo" ARTagBasicDemoCSharp.exe -u SHARPERCV_CAMERA
    window "C# ARTag Basic Demo" >/dev/null && click "Start Demo" && window "SharperCV Error" >/dev/null &&
        box_text | grep -q "no camera is connected" && click OK && gone "SharperCV Error" &&
        click "Start Demo" && window "SharperCV Error" >/dev/null
    local ok=$?
    stop
    return $ok
}
result "demo without a camera shows the SharperCV error" no_camera

# Demo: the overlay follows the black square, and goes with it. The array's origin sits at the
# square's centre; the green square is 30 of the array's 100 units above it, with the square
# 150 pixels wide and the window 2.5 times the frame: 112 window pixels up. The logo, red in a PPM
# whose header has a comment, is drawn 187 window pixels and more above the array's origin.
tracked() {
    frame 20 40
    mkdir "$tmp/run" && cp "$demo/panel_set.cf" "$tmp/run" &&
        { printf 'P6\n# red logo\n512 512\n255\n'; convert -size 512x512 xc:red -depth 8 rgb:-; } >"$tmp/run/ARTag_Logo_CSharp.ppm"
    start "$tmp/run" "$demo/ARTagBasicDemoCSharp.exe" SHARPERCV_CAMERA="$tmp/camera.ppm"
    window "C# ARTag Basic Demo" >/dev/null && click "Start Demo" || return 1
    glut=$(window "ARTag C# Demo ---- Tao OpenGL and SharperCV") || return 1
    shows "$glut" 237 175 green && shows "$glut" 237 50 red && shows "$glut" 237 400 black &&
        shows "$glut" 562 225 white || return 1
    frame 150 60
    shows "$glut" 562 225 green && shows "$glut" 237 175 white || return 1
    frame
    shows "$glut" 562 225 white && shows "$glut" 237 175 white && import -window "$glut" "$tmp/window.png" &&
        [ "$(convert "$tmp/window.png" -format '%[fx:mean>0.99]' info:)" = 1 ]
}
result "demo tracks the array in the camera frame" tracked

escape() {
    [ -n "${glut:-}" ] && xdotool windowfocus "$glut" && xdotool key Escape || return 1
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || return 0; sleep 0.2; done
    return 1
}
result "Escape ends the demo" escape

# Demo: the two ARTag errors, run from a folder whose panel_set.cf is missing, then lacks base0.
artag_errors() {
    local ok=0 expected
    frame 20 40
    mkdir "$tmp/cwd"
    for expected in "Error loading panel_set.cf" "Error associating array"; do
        start "$tmp/cwd" "$demo/ARTagBasicDemoCSharp.exe" SHARPERCV_CAMERA="$tmp/camera.ppm"
        window "C# ARTag Basic Demo" >/dev/null && click "Start Demo" && window "ARTag Error" >/dev/null &&
            box_text | grep -q "$expected" || { echo "  no box: $expected"; ok=1; }
        stop
        echo "base1 100" >"$tmp/cwd/panel_set.cf"
    done
    return $ok
}
result "demo shows the ARTag error boxes" artag_errors

# OpenGLTest: the version box, then the logo's top-left 320x240 corner as backdrop, here a grey
# 160x120 block over black, and the shapes at the fixed pose (positions projected from
# TestTaoOpenGL's matrix and frustum).
opengl_test() {
    mkdir -p "$tmp/logo"
    convert -size 512x512 xc:black -fill "rgb(150,150,150)" -draw "rectangle 0,0 159,119" -depth 8 "ppm:$tmp/logo/ARTag_Logo_CSharp.ppm"
    start "$tmp/logo" "$gltest/OpenGLTest.exe"
    window "Tao OpenGL Test" >/dev/null && click "Start Test" || return 1
    box_text | grep -q "ARTag version: stand-in 1.0" || { echo "  no version box"; return 1; }
    click OK
    local glut
    glut=$(window "Tao OpenGL Only Test") || return 1
    shows "$glut" 30 150 grey && shows "$glut" 30 500 black && shows "$glut" 292 345 green || return 1
    local r g b
    read -r r g b < <(pixel "$glut" 276 436)
    [ "$g" -gt $((r + 50)) ] || { echo "  no triangle: $r $g $b"; return 1; }
    import -window "$glut" -crop 15x1+225+337 -depth 8 txt:- | grep -qE '\((1[0-9][0-9]|2[0-9][0-9]),[0-3]?[0-9],' ||
        { echo "  no line"; return 1; }
}
result "OpenGLTest shows the version and draws the scene" opengl_test

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
