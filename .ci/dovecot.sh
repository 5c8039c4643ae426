#!/usr/bin/env bash
# A throwaway Dovecot IMAP server for runs and tests, everything inside one folder.
#
#   .ci/dovecot.sh start DIR PORT   writes DIR/dovecot.conf, starts Dovecot on 127.0.0.1:PORT
#                                   and waits until the port answers
#   .ci/dovecot.sh stop DIR         stops that Dovecot by the process id in DIR/run/master.pid
#
# User test@example.com, password secret. IMAP without TLS on PORT (STARTTLS offered with a
# self-signed certificate when openssl is there); logins are allowed without TLS.
# Mail is in DIR/mail as Maildir. The hierarchy delimiter is "." (Maildir++), or "/" when
# IMAP_LAYOUT=fs is set at start. The log is DIR/dovecot.log.
# Installs dovecot-imapd from Debian's packages when dovecot is missing.
set -euo pipefail

usage() {
    echo "usage: $0 start DIR PORT | stop DIR" >&2
    exit 2
}

port_answers() {
    # true when something accepts connections on 127.0.0.1:$1
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

install_dovecot() {
    if command -v dovecot >/dev/null 2>&1; then
        return
    fi
    local sudo=""
    if [ "$(id -u)" != 0 ]; then
        sudo="sudo"
    fi
    echo "dovecot.sh: installing dovecot-imapd" >&2
    $sudo apt-get update -q >/dev/null
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q dovecot-imapd >/dev/null
}

start() {
    local dir="$1" port="$2"
    case "$port" in
        ''|*[!0-9]*) echo "dovecot.sh: PORT must be a number" >&2; exit 2 ;;
    esac
    install_dovecot
    mkdir -p "$dir"
    dir="$(cd "$dir" && pwd)"
    if port_answers "$port"; then
        echo "dovecot.sh: port $port is already in use" >&2
        exit 1
    fi

    local me mygroup
    me="$(id -un)"
    mygroup="$(id -gn)"
    mkdir -p "$dir/run" "$dir/state" "$dir/mail"

    # Mail processes never run as root. Under root the test user's mail belongs to the
    # unprivileged user "dovecot" (made by the package); otherwise to the current user,
    # and all of Dovecot runs as that user.
    local mailuser mailgroup users_conf
    if [ "$(id -u)" = 0 ]; then
        mailuser=dovecot
        mailgroup=dovecot
        users_conf="default_internal_user = dovecot
default_login_user = dovenull"
        # the mail and auth processes must reach DIR and its files
        chmod 755 "$dir"
        chown -R "$mailuser:$mailgroup" "$dir/mail"
    else
        mailuser="$me"
        mailgroup="$mygroup"
        users_conf="default_internal_user = $me
default_internal_group = $mygroup
default_login_user = $me"
    fi

    local layout_opt=""
    if [ "${IMAP_LAYOUT:-}" = fs ]; then
        layout_opt=":LAYOUT=fs"
    fi

    # passwd-file: user:{scheme}password:uid:gid::home
    printf 'test@example.com:{PLAIN}secret:%s:%s::%s/mail/test\n' \
        "$(id -u "$mailuser")" "$(id -g "$mailuser")" "$dir" > "$dir/users"
    chmod 644 "$dir/users"
    if [ "$(id -u)" = 0 ] && command -v runuser >/dev/null 2>&1; then
        if ! runuser -u "$mailuser" -- test -r "$dir/users"; then
            echo "dovecot.sh: user $mailuser cannot reach $dir; use a folder such as one from mktemp -d" >&2
            exit 1
        fi
    fi

    local ssl_conf="ssl = no"
    if command -v openssl >/dev/null 2>&1; then
        if [ ! -f "$dir/cert.pem" ]; then
            openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
                -keyout "$dir/key.pem" -out "$dir/cert.pem" >/dev/null 2>&1
        fi
        ssl_conf="ssl = yes
ssl_cert = <$dir/cert.pem
ssl_key = <$dir/key.pem"
    fi

    # Dovecot 2.3 names the cleartext setting disable_plaintext_auth, 2.4 auth_allow_cleartext
    local cleartext="disable_plaintext_auth = no"
    case "$(dovecot --version)" in
        2.4*|3.*) cleartext="auth_allow_cleartext = yes" ;;
    esac

    cat > "$dir/dovecot.conf" <<EOF
# written by .ci/dovecot.sh
base_dir = $dir/run
state_dir = $dir/state
instance_name = dovecot-test-$port
log_path = $dir/dovecot.log
info_log_path = $dir/dovecot.log
protocols = imap
listen = 127.0.0.1
$users_conf
$cleartext
auth_mechanisms = plain login
# a refused login answers at once, and repeated refusals from 127.0.0.1 are not slowed down
auth_failure_delay = 0
first_valid_uid = $(id -u "$mailuser")
$ssl_conf

passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $dir/users
}
userdb {
  driver = passwd-file
  args = username_format=%u $dir/users
}

mail_location = maildir:~/Maildir$layout_opt
namespace inbox {
  inbox = yes
}

# no chroot, so that Dovecot also runs without root
service imap-login {
  chroot =
  inet_listener imap {
    address = 127.0.0.1
    port = $port
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    port = 0
  }
  inet_listener pop3s {
    port = 0
  }
}
service submission-login {
  inet_listener submission {
    port = 0
  }
}
service anvil {
  chroot =
  # no growing delay after refused logins (its socket closed; auth logs that it cannot reach it)
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
service lmtp {
  unix_listener lmtp {
    mode = 0600
  }
}
EOF

    dovecot -c "$dir/dovecot.conf"
    local i
    for i in $(seq 1 100); do
        if port_answers "$port"; then
            echo "dovecot.sh: Dovecot answers on 127.0.0.1:$port (pid $(cat "$dir/run/master.pid" 2>/dev/null))"
            return 0
        fi
        sleep 0.1
    done
    echo "dovecot.sh: Dovecot did not answer on port $port; its log:" >&2
    cat "$dir/dovecot.log" >&2 || true
    exit 1
}

stop() {
    local dir="$1"
    local pidfile="$dir/run/master.pid"
    if [ ! -f "$pidfile" ]; then
        echo "dovecot.sh: no $pidfile, nothing to stop" >&2
        return 0
    fi
    local pid
    pid="$(cat "$pidfile")"
    if kill "$pid" 2>/dev/null; then
        local i
        for i in $(seq 1 50); do
            if ! kill -0 "$pid" 2>/dev/null; then
                break
            fi
            sleep 0.1
        done
    fi
    rm -f "$pidfile"
    echo "dovecot.sh: stopped Dovecot (pid $pid)"
}

case "${1:-}" in
    start) [ $# -eq 3 ] || usage; start "$2" "$3" ;;
    stop) [ $# -eq 2 ] || usage; stop "$2" ;;
    *) usage ;;
esac
