/*
 * Messenger payload wrapping a JSON data string for its subscribers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace App.Messaging
{
    public class ReactMessageEvent: ValueChangedMessage<string>
    {
        public ReactMessageEvent(string jsonData) : base(jsonData) { }
    }
}
