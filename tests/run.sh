#!/usr/bin/env bash
# Starts the test servers on 127.0.0.1 (vsftpd, dovecot, aiosmtpd, http.server), runs the tests,
# then stops the servers it started, by process id.
set -u
here=$(cd "$(dirname "$0")" && pwd)
run=$(mktemp -d /tmp/dalsatix-tests.XXXXXX)
chmod 755 "$run"
pids=()
stop() {
    kill "${pids[@]}" 2>/dev/null
    wait "${pids[@]}" 2>/dev/null
    rm -rf "$run"
}
trap stop EXIT

# FTP: the chroot folder stays root's, /pub inside it is the anonymous user's
mkdir -p "$run/ftp/pub" /var/run/vsftpd/empty
chown ftp "$run/ftp/pub"
vsftpd "$here/vsftpd.conf" "-oanon_root=$run/ftp" &
pids+=($!)

# POP3: user "test", password "secret"
sed "s|@RUN@|$run|g" "$here/dovecot.conf" > "$run/dovecot.conf"
echo "test:{PLAIN}secret" > "$run/dovecot-users"
mkdir -p "$run/home/test"
chown -R dovecot:dovecot "$run/home"
dovecot -F -c "$run/dovecot.conf" &
pids+=($!)

# SMTP: each message is delivered to the maildir $run/mail
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail" &
pids+=($!)

# HTTP: serves a copy of tests/data that the CGI scripts' user "nobody" can reach
cp -r "$here/data" "$run/www"
/usr/bin/python3 -m http.server --cgi --bind 127.0.0.1 8089 -d "$run/www" >/dev/null 2>&1 &
pids+=($!)

for port in 2121 995 2525 8089; do
    for try in $(seq 50); do
        (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.2
    done
done

DALSATIX_TEST_RUN="$run" dotnet test "$here"
