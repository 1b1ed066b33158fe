#!/usr/bin/env bash
# The back office's one command: installs what is missing, builds, starts the services and runs or starts a program.
#   ./run.sh test           build, start PostgreSQL with the SQL Server stand-in (fresh POS database), RabbitMQ and
#                           the online API stand-in, and run the tests; ends with the line "N passed, N failed"
#   ./run.sh producer       publish the stock-movement backlog once (003, RabbitMQStoreProducer_App)
#   ./run.sh torratia       start the TorraTia service under mono-service (001)
#   ./run.sh torratia-stop  stop it (SIGTERM: OnStop)
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
api_record=/tmp/online-api.log
eventlog=/tmp/torratia-eventlog
exchange=store.stockmovements

install() {
    local missing=""
    for package in mono-complete mono-4.0-service postgresql rabbitmq-server; do
        dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
    fi
    dotnet build "$root/BackOffice.slnx" -v q -nologo
}

start_broker() {
    service rabbitmq-server start >/dev/null
    rabbitmq-plugins enable -q rabbitmq_management >/dev/null
    until rabbitmqadmin list exchanges >/dev/null 2>&1; do sleep 1; done
    rabbitmqadmin -q declare exchange name=$exchange type=fanout durable=true
    rabbitmqadmin -q declare queue name=$exchange durable=true
    rabbitmqadmin -q declare binding source=$exchange destination=$exchange
    echo "RabbitMQ on localhost:5672, exchange $exchange bound to queue $exchange"
}

start_api() {
    if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
        dotnet build "$root/stubs/OnlineServiceApi" -c Release -o "$root/stubs/OnlineServiceApi/bin/out" -v q -nologo >/dev/null
        nohup dotnet "$root/stubs/OnlineServiceApi/bin/out/OnlineServiceApi.dll" 5080 "$api_record" >/tmp/online-api.out 2>&1 &
        until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.5; done
    fi
    echo "Online API stand-in on http://localhost:5080/api/, its record: $api_record"
}

case "${1:-}" in
    test)
        install
        bash stubs/SqlServer/start.sh --fresh
        start_broker
        start_api
        tests=$root/tests/BackOffice.Tests/bin/Debug/net48
        packages=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')
        cp "$packages"/xunit.runner.console/2.9.3/tools/net48/* "$tests/"
        mkdir -p "$eventlog"
        rm -f "$tests/results.xml"
        set +e
        (cd "$tests" && MONO_EVENTLOG_TYPE=local:$eventlog ONLINE_API_RECORD=$api_record mono xunit.console.exe BackOffice.Tests.dll -appdomains denied -parallel none -xml "$tests/results.xml")
        set -e
        passed=$(grep -o 'passed="[0-9]*"' "$tests/results.xml" | head -1 | tr -dc 0-9)
        failed=$(grep -o 'failed="[0-9]*"' "$tests/results.xml" | head -1 | tr -dc 0-9)
        echo "${passed:-0} passed, ${failed:-0} failed"
        [ "${failed:-1}" = 0 ] && [ "${passed:-0}" -gt 0 ]
        ;;
    producer)
        install
        bash stubs/SqlServer/start.sh
        start_broker
        cd 003_RabbitMQStoreProducerApp/src/RabbitMQ_StoreProducer_App/bin/Debug/net48
        mono RabbitMQStoreProducer_App.exe
        ;;
    torratia)
        install
        bash stubs/SqlServer/start.sh
        start_api
        mkdir -p "$eventlog"
        MONO_EVENTLOG_TYPE=local:$eventlog mono-service -l:/tmp/torratia.lock -d:"$root/001_TorraTia/src/TorraTia/bin/Debug/net48" TorraTia.exe
        echo "TorraTia started (pid file /tmp/torratia.lock), event log in $eventlog"
        ;;
    torratia-stop)
        kill "$(cat /tmp/torratia.lock)"
        ;;
    *)
        sed -n '2,7p' "$0"
        exit 2
        ;;
esac
