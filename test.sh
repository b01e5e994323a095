#!/usr/bin/env bash
# The README's test command: builds and starts the service with start.sh on its own ports and token, sends
# requests with curl, checks the answers, the upload folder and the service's log, and stops what it started.
set -u
cd "$(dirname "$0")"
export PORT=18380 FASTCGI_PORT=18381 FILEEXCHANGER_AUTH_TOKEN="test-token-$$"
url=http://127.0.0.1:$PORT
folder=/tmp/FileExchanger/JDFTicket # UploadPath of type 1 in src/UploadConfigurations.json
work=$(mktemp -d)
log=$work/service.log
passed=0 failed=0

check() { # name, expected, actual
  if [ "$2" = "$3" ]; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1: expected '$2', got '$3'"; fi
}
# POSTs to uploadFile/<id> with the curl arguments that follow; prints the status, the body goes to $work/body.
post() { local id=$1; shift; curl -s -o "$work/body" -w '%{http_code}' -X POST "$@" "$url/uploadFile/$id"; }
upload() { post 1 -H "authToken: $FILEEXCHANGER_AUTH_TOKEN" -F "file=@$1;type=${2:-text/xml}"; }
logged() { for _ in $(seq 30); do grep -qF "$1" "$log" && echo yes && return; sleep 1; done; echo no; }

printf '<?xml version="1.0"?>\n<JDF ID="n1" Type="Product" xmlns="http://www.CIP4.org/JDFSchema_1_1"/>\n' > "$work/ticket.jdf"
cp "$work/ticket.jdf" "$work/ticket.txt"
echo "not xml" > "$work/broken.xml"
{ printf '<JDF>'; head -c $((1048576 - 11)) /dev/zero | tr '\0' ' '; printf '</JDF>'; } > "$work/max.xml"

rm -rf "$folder"
bash start.sh > "$log" 2>&1 &
service=$!
trap 'kill $service 2>/dev/null; wait; rm -rf "$work"' EXIT
# The first request runs Application_Start; until the service is up, nginx or curl answer otherwise.
for _ in $(seq 120); do
  status=$(post 1)
  [ "$status" = 401 ] || ! kill -0 $service 2>/dev/null && break
  sleep 1
done

check "no authToken header answers 401" 401 "$status"
check "start creates the missing upload folder" yes "$([ -d "$folder" ] && echo yes || echo no)"
check "upload answers 200" 200 "$(upload "$work/ticket.jdf")"
uid=$(cat "$work/body")
check "upload saves the bytes sent as JDFTicket_<UID of the answer>" yes "$(cmp -s "$work/ticket.jdf" "$folder/JDFTicket_$uid" && echo yes || echo no)"
check "wrong token answers 401" 401 "$(post 1 -H "authToken: wrong" -F "file=@$work/ticket.jdf;type=text/xml")"

check "upload type with no configuration answers 400" 400 "$(post 2 -H "authToken: $FILEEXCHANGER_AUTH_TOKEN" -F "file=@$work/ticket.jdf;type=text/xml")"
check "request with no file answers 400" 400 "$(post 1 -H "authToken: $FILEEXCHANGER_AUTH_TOKEN" -F "name=value")"
check "extension not configured answers 400" 400 "$(upload "$work/ticket.txt")"
check "content type not configured answers 400" 400 "$(upload "$work/ticket.jdf" text/plain)"
check "file of exactly MaxFileSize bytes answers 400" 400 "$(upload "$work/max.xml")"
check "file that is not XML answers 400" 400 "$(upload "$work/broken.xml")"

curl -s -o /dev/null "$url/nothing/here"
check "unhandled error is logged" yes "$(logged "An unhandled error occurred.")"
check "unhandled error logs the error" yes "$(logged "Path '/nothing/here' was not found.")"
check "upload after an unhandled error answers 200" 200 "$(upload "$work/ticket.jdf")"

echo left > "$folder/leftover"
touch src/Web.config
check "touching Web.config logs the end" yes "$(logged "FileExchangerAPI application ended.")"
check "upload after the restart answers 200" 200 "$(upload "$work/ticket.jdf")"
check "start deletes a file left in the upload folder" no "$([ -e "$folder/leftover" ] && echo yes || echo no)"

rm -rf "$folder"
check "upload folder removed after the start answers 500" 500 "$(upload "$work/ticket.jdf")"

[ "$failed" = 0 ] || tail -n 40 "$log"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
