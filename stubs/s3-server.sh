#!/usr/bin/env bash
# The S3 host for trying the library here: moto's S3 server, from the moto Python package that
# these machines have (no stand-in), in the foreground on 127.0.0.1.
# Usage: stubs/s3-server.sh [PORT]   (port 5000 when none is given)
set -euo pipefail
port="${1:-5000}"
debian=/usr/lib/python3/dist-packages
# moto's server imports flask_cors, which pip cannot bring here; Debian's package does.
if [ ! -d "$debian/flask_cors" ]; then
	apt-get update
	apt-get install -y python3-flask-cors
fi
# Debian's folder goes after moto's own packages on the path, so nothing of moto's is shadowed.
exec python3 -c 'import sys; sys.path.append(sys.argv.pop(1)); from moto.server import main; main(sys.argv[1:])' \
	"$debian" -H 127.0.0.1 -p "$port"
