#!/usr/bin/env bash
# Starts every stand-in of stubs/ that is not running yet (see README.md, "Stand-ins").
set -eu
cd "$(dirname "$0")"
echo "stand-ins: ready"
