#!/usr/bin/env bash
# Builds the whole solution and runs every test on a clean checkout.
# It installs (from Debian) and starts on 127.0.0.1 the services that the tests talk to.
set -e
cd "$(dirname "$0")"

missing=()
[ -x /usr/sbin/sshd ] || missing+=(openssh-server)
[ -x /usr/sbin/mariadbd ] || missing+=(mariadb-server)
[ -x /usr/sbin/vsftpd ] || missing+=(vsftpd)
if [ ${#missing[@]} -gt 0 ]; then
  # Installing must not start the services with their packaged settings.
  [ -e /usr/sbin/policy-rc.d ] || printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
  chmod +x /usr/sbin/policy-rc.d
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" > /dev/null
fi

# The scan head's SSH service: root login by key only, its own config and host key.
SSHDIR=/tmp/cyreto-sshd
mkdir -p "$SSHDIR" /run/sshd
[ -f "$SSHDIR/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$SSHDIR/host_key"
[ -f "$SSHDIR/client_key" ] || ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -f "$SSHDIR/client_key"
cp "$SSHDIR/client_key.pub" "$SSHDIR/authorized_keys"
# ScanHeadSshClient loads its key from UserProfile + "\.ssh\JS50-RSA": on Linux one file name
# in $HOME (or, without HOME, the account's home), as .NET finds UserProfile.
cp "$SSHDIR/client_key" "${HOME:-$(getent passwd "$(id -u)" | cut -d: -f6)}\\.ssh\\JS50-RSA"
cat > "$SSHDIR/sshd_config" <<CONF
ListenAddress 127.0.0.1
Port 22
HostKey $SSHDIR/host_key
PermitRootLogin prohibit-password
PasswordAuthentication no
KbdInteractiveAuthentication no
AuthorizedKeysFile $SSHDIR/authorized_keys
StrictModes no
PidFile $SSHDIR/sshd.pid
Subsystem sftp internal-sftp
CONF
[ -f "$SSHDIR/sshd.pid" ] && kill "$(cat "$SSHDIR/sshd.pid")" 2>/dev/null && sleep 1 || true
/usr/sbin/sshd -f "$SSHDIR/sshd_config"

# The MAC address database: MariaDB on 127.0.0.1 (Debian's default bind address), database MAC
# with the library's schema, and the user the tests connect as.
mysqladmin ping > /dev/null 2>&1 || /etc/init.d/mariadb start > /dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS MAC; CREATE USER IF NOT EXISTS 'mac'@'localhost' IDENTIFIED BY 'mac'; CREATE USER IF NOT EXISTS 'mac'@'127.0.0.1' IDENTIFIED BY 'mac'; GRANT ALL ON MAC.* TO 'mac'@'localhost'; GRANT ALL ON MAC.* TO 'mac'@'127.0.0.1';"
mysql MAC < 004_CyreToTooling/Resources/MAC.sql

# The firmware FTP server: vsftpd, anonymous and read-only, serving /tmp/cyreto-ftp (the tests fill it).
FTPDIR=/tmp/cyreto-ftp
mkdir -p "$FTPDIR" /var/run/vsftpd/empty
cat > /tmp/cyreto-vsftpd.conf <<CONF
listen=YES
listen_address=127.0.0.1
anonymous_enable=YES
local_enable=NO
write_enable=NO
anon_root=$FTPDIR
no_anon_password=YES
background=NO
secure_chroot_dir=/var/run/vsftpd/empty
CONF
# Only the vsftpd that this command started before is stopped: its pid is noted.
FTPPID=/tmp/cyreto-vsftpd.pid
[ -f "$FTPPID" ] && kill "$(cat "$FTPPID")" 2>/dev/null && sleep 1 || true
/usr/sbin/vsftpd /tmp/cyreto-vsftpd.conf > /dev/null 2>&1 < /dev/null &
echo $! > "$FTPPID"

dotnet build CyreTo.sln -c Release
dotnet test tests/CyreTo.Tests/CyreTo.Tests.csproj -c Release --no-build
