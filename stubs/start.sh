# 실행기를 빌드하고 대역(socat 게임 서버, nc 게임 클라이언트, 빈 ddraw.dll)과 함께 띄운다
set -e
cd "$(dirname "$0")/../src"
dotnet build
cd bin/Debug/net48
cp -L /bin/nc Client.exe
: > ddraw.dll
socat -u TCP-LISTEN:2000,bind=127.0.0.1,reuseaddr,fork OPEN:/dev/null &
trap "kill $!" EXIT
mono Patch.exe
