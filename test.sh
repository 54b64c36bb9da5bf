#!/usr/bin/env bash
# Inicia el sitio en segundo plano sobre una base de datos nueva, espera a que responda,
# ejecuta las pruebas y detiene lo que inició.
set -u
cd "$(dirname "$0")"
registro=$(mktemp)
BD_NUEVA=1 ./start.sh > "$registro" 2>&1 &
sitio=$!
trap 'kill $sitio 2>/dev/null; wait $sitio' EXIT

until curl -sf -o /dev/null http://127.0.0.1:8080/Login.aspx; do
    if ! kill -0 $sitio 2>/dev/null; then
        cat "$registro"
        exit 1
    fi
    sleep 2
done

dotnet test tests/HelpDesck.Tests
