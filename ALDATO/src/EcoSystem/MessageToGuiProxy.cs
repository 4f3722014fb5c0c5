/*
 * Carries messages from non-GUI code to any subscribers of a static event, as a string key,
 * optional arguments and an error flag.
 */
using System;


namespace ALDATO.EcoSystem {
    public class MessageToGuiEventArgs {
        public MessageToGuiEventArgs(bool isError, string msgIdent, params object[] args) {
            this.MsgIdent = msgIdent;
            this.IsError = isError;
            this.Args = args;
        }

        public string MsgIdent { get; set; }
        public bool IsError { get; set; }
        public object[] Args { get; set; }
    }


    public static class MessageToGuiProxy {
        public static event Action<MessageToGuiEventArgs> Message;

        public static void DoMessage(bool isError, string msgIdent, params object[] args) {
            // With no subscriber the message is silently dropped.
            if (Message != null) {
                Message(new MessageToGuiEventArgs(isError, msgIdent, args));
            }
        }
    }

}
