/*
 * Messenger payload carrying one string value, passed unchanged to subscribers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace App.Messaging
{
    public class NewTokenEvent: ValueChangedMessage<string>
    {
        public NewTokenEvent(string value): base(value){}
    }
}
