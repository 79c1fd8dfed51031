"""Stand-in for the mail server (started by start.sh): aiosmtpd's Maildir handler, with AUTH left
out of the EHLO answer so the senders' System.Net.Mail client sends without logging in."""
from aiosmtpd.handlers import Mailbox


class MaildirNoAuth(Mailbox):
    async def handle_EHLO(self, server, session, envelope, hostname, responses):
        session.host_name = hostname
        return [r for r in responses if not r.startswith("250-AUTH")]
