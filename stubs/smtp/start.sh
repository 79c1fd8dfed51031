#!/usr/bin/env bash
# Stand-in for the mail server that the senders reach by name on port 587 with STARTTLS
# (mail.kiosk-mailer.example, mail.kioskmail.example, mail.mail-service.example): Debian's
# python3-aiosmtpd on 127.0.0.1:587 with a self-signed certificate for those names, which this
# script makes the machine trust (update-ca-certificates), the names mapped to 127.0.0.1 in
# /etc/hosts, and no AUTH advertised. Delivered mail lands in the Maildir /tmp/signalbroker-maildir
# (one file per message in new/). Safe to run again: it restarts the server and keeps the Maildir.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
names=(mail.kiosk-mailer.example mail.kioskmail.example mail.mail-service.example)
state=/var/lib/signalbroker-smtp
maildir=/tmp/signalbroker-maildir
ca=/usr/local/share/ca-certificates/signalbroker-smtp.crt
mkdir -p "$state" "$maildir"/{new,cur,tmp}

if [ ! -s "$state/key.pem" ] || ! cmp -s "$state/cert.pem" "$ca"; then
  san=$(printf 'DNS:%s,' "${names[@]}")
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=${names[0]}" \
    -addext "subjectAltName=${san%,}" -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
  cp "$state/cert.pem" "$ca"
  update-ca-certificates >/dev/null
fi

for n in "${names[@]}"; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$n\$" /etc/hosts || echo "127.0.0.1 $n" >> /etc/hosts
done

# Stop the server this script started last time (only that process).
if [ -f "$state/pid" ]; then
  pid=$(cat "$state/pid")
  if grep -qs aiosmtpd "/proc/$pid/cmdline"; then
    kill "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
  fi
fi

PYTHONPATH="$here" setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:587 \
  --tlscert "$state/cert.pem" --tlskey "$state/key.pem" \
  -c maildir_handler.MaildirNoAuth "$maildir" >"$state/log" 2>&1 </dev/null &
echo $! > "$state/pid"

for _ in $(seq 50); do
  if (exec 3<>/dev/tcp/127.0.0.1/587) 2>/dev/null; then
    echo "SMTP stand-in on 127.0.0.1:587 (STARTTLS), Maildir $maildir"
    exit 0
  fi
  sleep 0.1
done
echo "SMTP stand-in did not start; see $state/log" >&2
cat "$state/log" >&2
exit 1
