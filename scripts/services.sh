#!/usr/bin/env bash
# Installs and starts what the service needs on this machine, for the tests and for a local start:
# MariaDB with the database, its user, the schema and the sample bank row (db/); the bank's SFTP
# server (sshd on 127.0.0.1:2299 with a local user); a gpg key pair for the bank in the keyring and
# as files; the remote and local folders. Running it again does no harm. Needs root.
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DRIVE=/srv/tollxpert/
SFTP_ROOT=/srv/tollsftp
SFTP_USER=tollsftp
SFTP_PASSWORD=TollSftp2026
SFTP_PORT=2299
SSHD_DIR=/etc/tollxpert-sftp
BANK_KEY=bank@tollxpert.local

need=""
command -v mariadbd >/dev/null 2>&1 || need="$need mariadb-server"
[ -x /usr/sbin/sshd ] || need="$need openssh-server"
command -v gpg >/dev/null 2>&1 || need="$need gnupg"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

# MariaDB: the code fills the connection string's user and password with the literal
# placeholders <db-user> and <db-password>, so that is the account.
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi
for _ in $(seq 1 30); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
mariadb -e "CREATE DATABASE IF NOT EXISTS tollxpert;
  CREATE USER IF NOT EXISTS '<db-user>'@'localhost' IDENTIFIED BY '<db-password>';
  CREATE USER IF NOT EXISTS '<db-user>'@'127.0.0.1' IDENTIFIED BY '<db-password>';
  GRANT ALL ON tollxpert.* TO '<db-user>'@'localhost';
  GRANT ALL ON tollxpert.* TO '<db-user>'@'127.0.0.1';"
mariadb tollxpert < "$ROOT/db/schema.sql"
mariadb tollxpert < "$ROOT/db/sample.sql"

# gpg: GpgIntegType 1 encrypts to the recipient PublicKeyPath and decrypts from the keyring;
# PgpIntegration reads the exported public key (BankSFTPPublicKey) and private key (PrivateKeypath).
if ! gpg --batch --list-secret-keys "$BANK_KEY" >/dev/null 2>&1; then
  gpg --batch --passphrase '' --quick-gen-key "Toll Bank <$BANK_KEY>" default default never 2>/dev/null
fi
mkdir -p "${DRIVE}Keys"
gpg --batch --armor --export "$BANK_KEY" > "${DRIVE}Keys/bank_public.asc"
gpg --batch --pinentry-mode loopback --passphrase '' --armor --export-secret-keys "$BANK_KEY" > "${DRIVE}Keys/bank_private.asc"

# SFTP: a user with a password and the remote folders that appsettings names.
id "$SFTP_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
mkdir -p "$SFTP_ROOT"/{Blacklist,Discount,Reconciliation,Transactions,Images,QCT,Ack/Files,Ack/Images}
chown -R "$SFTP_USER" "$SFTP_ROOT"
mkdir -p "$SSHD_DIR" /run/sshd
[ -f "$SSHD_DIR/host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$SSHD_DIR/host_ed25519_key"
# The bank row's FingPrintKey is this server's host key fingerprint (SHA256:...), which the
# service checks on every connection.
FINGERPRINT=$(ssh-keygen -l -E sha256 -f "$SSHD_DIR/host_ed25519_key.pub" | awk '{print $2}')
mariadb tollxpert -e "SET @fingerprint = '$FINGERPRINT';
  PREPARE setkey FROM 'UPDATE mfastagbank SET FingPrintKey = ? WHERE SftpAddress = ''127.0.0.1''';
  EXECUTE setkey USING @fingerprint;"
cat > "$SSHD_DIR/sshd_config" <<EOF
Port $SFTP_PORT
ListenAddress 127.0.0.1
HostKey $SSHD_DIR/host_ed25519_key
PidFile /run/tollxpert-sftp.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers $SFTP_USER
Subsystem sftp internal-sftp
EOF
if ! { [ -f /run/tollxpert-sftp.pid ] && kill -0 "$(cat /run/tollxpert-sftp.pid)" 2>/dev/null; }; then
  /usr/sbin/sshd -f "$SSHD_DIR/sshd_config"
fi

# Local folders that the bank row names under the Drive (the downloads do not create theirs).
mariadb -N tollxpert -e "select TranFilePath, TranencFilePath, TransentFilePath, ReconFilePath, DecryptTreconFilePath,
  DecryptFinalReconfilep, BlacklistFilepath, DecryptBlacklistFilepath, DecryptFinalblacklistFilePath, DiscountFilePath,
  DecryptDiscountFilePath, DecryptFinalDiscountFilePath, LaneImageUnprocessFilepath, LaneImageProcessFilePath from mfastagbank" \
  | tr '\t' '\n' | while read -r folder; do mkdir -p "$DRIVE$folder"; done
echo "services: MariaDB, SFTP on 127.0.0.1:$SFTP_PORT and the gpg key are ready"
