// Stands in for Plugin.Messaging: a mail handed to the mail app is appended to outbox.txt in the
// phone's data folder and announced to the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;

namespace Plugin.Messaging
{
    public interface IEmailMessage { }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(IEmailMessage email);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new PhoneMessaging();
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage message = new EmailMessage();

        public EmailMessageBuilder Subject(string subject) { message.Subject = subject; return this; }
        public EmailMessageBuilder Body(string body) { message.Body = body; return this; }
        /// <summary>
        /// Only the path and content type are kept, as text, and no file is opened, whereas the
        /// plugin attaches the file itself to the mail.
        /// </summary>
        public EmailMessageBuilder WithAttachment(string filePath, string contentType) { message.Attachments.Add(filePath + " (" + contentType + ")"); return this; }
        public IEmailMessage Build() => message;
    }

    class EmailMessage : IEmailMessage
    {
        public string Subject = "", Body = "";
        public List<string> Attachments = new List<string>();
    }

    class PhoneMessaging : IMessaging, IEmailTask
    {
        public IEmailTask EmailMessenger => this;
        /// <summary>
        /// Always true here, where the plugin reports whether the device can send mail at all.
        /// </summary>
        public bool CanSendEmail => true;

        public void SendEmail(IEmailMessage email)
        {
            var mail = (EmailMessage)email;
            var text = "--- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + "Subject: " + mail.Subject + Environment.NewLine
                + string.Concat(mail.Attachments.Select(a => "Attachment: " + a + Environment.NewLine)) + mail.Body + Environment.NewLine;
            File.AppendAllText(Path.Combine(Phone.DataFolder, "outbox.txt"), text);
            Phone.Say("mail app: \"" + mail.Subject + "\" with " + mail.Attachments.Count + " attachment(s) written to outbox.txt");
        }
    }
}
