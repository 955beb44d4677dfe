#!/bin/bash
# ./run.sh tests: builds everything and runs all tests. ./run.sh example: builds and runs the example.
# Meanwhile the SQL Server stand-in listens on 127.0.0.1:14330 with a new database, and
# INI/MWSqlDB.ini points MWSqlDB at it.
set -e
cd "$(dirname "$0")"
dotnet build $1
cd $1/bin/Debug/net48
rm -f MW_Household.db
mkdir -p INI
printf '[DEFAULT]\r\nConnectionString=Data Source=127.0.0.1,14330;Database=MW_Household;User Id=sa;Password=stand-in\r\n' > INI/MWSqlDB.ini
mono ../../../../stubs/SqlServer/bin/Debug/net48/SqlServer.exe 14330 MW_Household.db ../../../../sql/MW_Household.sql &
server=$!
trap "kill $server" EXIT
until (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null; do kill -0 $server; sleep 0.2; done
if [ $1 = tests ]; then
    xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests.dll -noshadow -parallel none
else
    xvfb-run -a mono Example.exe
fi
