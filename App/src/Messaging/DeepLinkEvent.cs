/*
 * Messenger payload carrying a single URL string from its sender to subscribers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace App.Messaging
{
    public class DeepLinkEvent: ValueChangedMessage<string>
    {
        public DeepLinkEvent(string url): base(url){}
    }
}
