/*
 * Stand-in for Xam.Plugins.Messaging: e-mails built here go to the stand-in phone's outbox.
 */
using StandIn;

namespace Plugin.Messaging
{
    public class EmailMessage
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHtml { get; set; }
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            email.To = to;
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            email.Subject = subject;
            return this;
        }

        public EmailMessageBuilder BodyAsHtml(string body)
        {
            email.Message = body;
            email.IsHtml = true;
            return this;
        }

        public EmailMessage Build() => email;
    }

    public class EmailTask
    {
        /// <summary>
        /// Always true in this stub, while the library checks whether the device can send e-mail.
        /// </summary>
        public bool CanSendEmail => true;

        /// <summary>
        /// Here IsHtml is not passed on.
        /// </summary>
        public void SendEmail(EmailMessage email) =>
            Phone.SendEmail(new PhoneEmail { To = email.To, Subject = email.Subject, Body = email.Message });
    }

    public class Messaging
    {
        public EmailTask EmailMessenger { get; } = new EmailTask();
    }

    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }
}
