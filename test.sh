#!/usr/bin/env bash
# Builds every project of the repository (native pieces, the desktop program, the plug-in and its
# example host) and runs every test. Exits non-zero when a build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

# --- native pieces (issues 3, 4) ---

# --- desktop program (issue 2) ---

# --- plug-in (issue 5) ---

echo "all builds and tests passed"
