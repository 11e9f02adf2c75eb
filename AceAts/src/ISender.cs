using System;

namespace Ace
{
    /// <summary>
    /// Sends a request and gives its reply.
    /// </summary>
    public interface ISender
    {
        /// <summary>
        /// Sends the message; it is sent again <paramref name="retries"/> times when no reply
        /// comes within <paramref name="timeout"/> milliseconds.
        /// </summary>
        IAsyncResult BeginSend(IMessage message, int timeout, int retries, AsyncCallback callback, object state);

        /// <summary>
        /// Gives the reply; throws <see cref="Ace.Ats.AtsFaultException"/> for a fault,
        /// <see cref="TimeoutException"/> for no reply and <see cref="System.IO.IOException"/>
        /// when the link is lost.
        /// </summary>
        IMessage EndSend(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Something that is told what happens on a panel.
    /// </summary>
    public interface IListener
    {
    }

    /// <summary>
    /// Keeps the listeners of a panel.
    /// </summary>
    public interface INotifier
    {
        void AddListener(IListener listener);

        void RemoveListener(IListener listener);
    }

    /// <summary>
    /// Gets the messages the panel sends unasked, in order.
    /// </summary>
    public interface IEventListener : IListener
    {
        /// <summary>
        /// Returns true when the message was handled; later listeners do not get it then.
        /// </summary>
        bool Received(ISender device, IMessage message);
    }

    /// <summary>
    /// Is told when the link to the panel is lost.
    /// </summary>
    public interface IConnectionStateListener : IListener
    {
        void ConnectionState(ISender device, bool online);
    }
}
