// Stand-in for Optimizely CMS's notifications: the notifier keeps every posted message, as the CMS keeps them for its users, and logs it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace EPiServer.Notification
{
    public interface INotificationUser
    {
        string UserName { get; }
    }

    public class NotificationUser : INotificationUser
    {
        public NotificationUser(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }
    }

    public class NotificationMessage
    {
        public string ChannelName { get; set; }
        public string TypeName { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public INotificationUser Sender { get; set; }
        public IEnumerable<INotificationUser> Recipients { get; set; }
    }

    public interface INotifier
    {
        Task PostNotificationAsync(NotificationMessage message);
    }

    public class InMemoryNotifier : INotifier
    {
        private readonly ILogger<InMemoryNotifier> logger;

        public InMemoryNotifier(ILogger<InMemoryNotifier> logger)
        {
            this.logger = logger;
        }

        public List<NotificationMessage> Messages { get; } = new List<NotificationMessage>();

        public Task PostNotificationAsync(NotificationMessage message)
        {
            lock (Messages)
            {
                Messages.Add(message);
            }
            logger.LogInformation("Notification '{Subject}' from {Sender} to {Recipients}: {Content}",
                message.Subject, message.Sender?.UserName, string.Join(", ", message.Recipients.Select(r => r.UserName)), message.Content);
            return Task.CompletedTask;
        }
    }
}
