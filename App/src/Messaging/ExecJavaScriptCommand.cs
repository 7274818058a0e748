/*
 * Messenger payload holding script text produced by JavaScriptCommunication.ExecuteJavascript for
 * execution.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace App.Messaging
{
    public class ExecJavaScriptCommand : ValueChangedMessage<string>
    {
        public ExecJavaScriptCommand(string code) : base(code) { }
    }
}
