#!/usr/bin/env bash
# The README's test command: builds src/ and stubs/.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/FileExchanger.csproj
