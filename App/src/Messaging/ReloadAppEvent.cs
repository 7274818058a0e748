/*
 * Parameterless messenger signal whose carried value is always true.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace App.Messaging
{
    public class ReloadAppEvent: ValueChangedMessage<bool>
    {
        public ReloadAppEvent() : base(true) { }
    }
}
