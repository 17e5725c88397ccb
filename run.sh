#!/usr/bin/env bash
# One run of BXCMSSCHEDULER as its scheduler starts it: the database up, the site-service stand-in
# (stubs/SiteService) on the URLs of the README's example rows with the LOGON_NAME of App.config,
# then BXCMSSCHEDULER.exe, and last its execution.log.
set -e
cd "$(dirname "$0")"
bash db/setup.sh
dotnet build stubs/SiteService -v quiet -nologo
out=stubs/SiteService/bin/Debug/net48
pwd=$(sed -n '/"LOGON_NAME"/,/<\/value>/s:.*<value>\(.*\)</value>.*:\1:p' $out/BXCMSSCHEDULER.exe.config)
mono $out/SiteService.exe "$pwd" http://127.0.0.1:8081/ http://127.0.0.1:8082/ &
stub=$!
trap 'kill $stub' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8082) 2>/dev/null; do sleep 0.2; done
MONO_IOMAP=all mono $out/BXCMSSCHEDULER.exe
cat $out/execution.log
