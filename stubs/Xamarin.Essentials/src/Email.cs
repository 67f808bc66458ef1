// Stands in for Xamarin.Essentials on the phone: the mail composer, which keeps each draft it is given.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        /// <summary>The drafts the mail app was opened with, oldest first.</summary>
        public static List<EmailMessage> Drafts { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            lock (Drafts)
            {
                Drafts.Add(message);
            }
            Console.WriteLine($"Email draft to {string.Join(", ", message.To ?? new List<string>())}: {message.Subject}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; }
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }
}
