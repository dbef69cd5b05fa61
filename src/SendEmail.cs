/*
 * Mails a failed board's log: from <kazetaNAME>@<MailDomain> to MailTo over SMTP at
 * MailHost:MailPort, without SSL and with a 10 s timeout. SendAsync returns at once, so the
 * station goes on while the message is sent.
 */
using System;
using System.Net.Mail;

namespace AutoTester3
{
    public class SendEmail
    {
        public void SEND(string subject, string body)
        {
            FindSettings findsetting = new FindSettings();
            MailAddress from = new MailAddress(FormStart.kazetaNAME + "@" + findsetting.FindValueOf("MailDomain"), FormStart.kazetaNAME);
            MailAddress to = new MailAddress(findsetting.FindValueOf("MailTo"));
            SmtpClient smtp = new SmtpClient();
            smtp.Host = findsetting.FindValueOf("MailHost");
            smtp.Port = Convert.ToInt32(findsetting.FindValueOf("MailPort"));
            smtp.EnableSsl = false;
            smtp.Timeout = 10000;
            MailMessage message = new MailMessage(from, to);
            message.Subject = subject;
            message.Body = body;
            smtp.SendAsync(message, null);
        }
    }
}
