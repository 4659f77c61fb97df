#!/bin/bash
# Builds the site, starts it as the README does and checks its jobs over HTTP.
cd "$(dirname "$0")"
dotnet build src || exit 1
t=$(mktemp -d) u=http://127.0.0.1:8080 pass=0 fail=0
set -m; ./start > $t/log 2>&1 & trap "kill -- -$!" EXIT
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
up() { curl -s -F RadUAG_fileName=t.pdf -F RadUAG_targetFolder=ClientBin/pdf -F RadUAG_position=$1 -F RadUAG_finalFileRequest=$2 -F file=@$3 $u/RadUploadHandler.ashx; }
png() { curl -sf -o /dev/null -w %{content_type} $u/ClientBin/images/image_$1.png; }
for i in $(seq 60); do curl -sf $u/Default.aspx > $t/page && break; sleep 1; done
check "start page holds form1" 'curl -sf $u/ | cat - $t/page | grep -c "id=\"form1\"" | grep -qx 2'

cd $t && gs -q -sDEVICE=pdfwrite -o t.pdf -c showpage showpage showpage && gs -q -sDEVICE=pdfwrite -o one.pdf -c showpage
head -c 1000 t.pdf > a; tail -c +1001 t.pdf > b
up 0 false a > /dev/null
check "3 pages answered" '[ "$(up 1000 true b)" = numberOfPages=3 ]'
check "chunks saved" 'curl -sf $u/ClientBin/pdf/t.pdf | cmp - t.pdf'
for i in $(seq 30); do [ "$(png 3)" = image/png ] && break; sleep 1; done
check "pages rendered" '[ "$(png 1)$(png 2)$(png 3)" = image/pngimage/pngimage/png ]'

check "1 page answered" '[ "$(up 0 true one.pdf)" = numberOfPages=1 ]'
check "old pages cleared" '! png 2 > /dev/null && ! png 3 > /dev/null'
echo "$pass passed, $fail failed"
[ $fail = 0 ]
