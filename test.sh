#!/usr/bin/env bash
# Builds every project of the repository (native pieces, the desktop program, the plug-in and its
# example host) and runs every test. Exits non-zero when a build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"

# --- native pieces ---
# The Mantel library, the kernel32 and graphics-device stand-ins, the shutdown.exe stand-in,
# copied next to the program and next to the desktop tests.
mkdir -p build/native
gcc -O2 -shared -fPIC -o build/native/libmantel.so src/____/native/mantel.c -lm
gcc -O2 -shared -fPIC -o build/native/libmantelcuda.so stubs/cuda/mantelcuda.c -Lbuild/native -lmantel -Wl,-rpath,'$ORIGIN'
gcc -O2 -shared -fPIC -o build/native/libkernel32.so stubs/kernel32/kernel32.c -ldl
cp stubs/shutdown/shutdown.exe build/native/ && chmod +x build/native/shutdown.exe
for d in src/____/bin/Debug/net48 tests/Desktop.Tests/bin/Debug/net48; do mkdir -p "$d" && cp build/native/* "$d"/; done

# --- desktop program ---
# Building the tests builds the program (src/____/bin/Debug/net48) too; the runner goes by its exit code.
dotnet build -v q -nologo tests/Desktop.Tests/Desktop.Tests.csproj
# The tests save settings to the registry, which Mono keeps under $HOME: they get a home of their own.
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
HOME="$(mktemp -d)" xvfb-run -a mono "$runner" tests/Desktop.Tests/bin/Debug/net48/Desktop.Tests.dll -parallel none -noshadow

# --- plug-in: the Ogg Opus reader stand-in, loaded by the example host at run time ---
dotnet build -v q -nologo stubs/Concentus.Oggfile/Concentus.Oggfile.csproj

# --- plug-in ---
# Building the tests builds the plug-in, the host's stand-ins and the example host; the tests run
# the example host's scenarios and the plug-in's rules.
dotnet test -v q -nologo tests/Isolation.Tests/Isolation.Tests.csproj

echo "all builds and tests passed"
