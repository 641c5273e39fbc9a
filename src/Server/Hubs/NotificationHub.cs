using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace AutoservisSystem.Server.Hubs
{
    public class NotificationHub : Hub
    {
        // Every page reloads on ReceiveMessage, the sender's own page too.
        public Task SendMessage() => Clients.All.SendAsync("ReceiveMessage");
    }
}
