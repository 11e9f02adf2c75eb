/*
 * Adapts an existing communication channel to AbstractCommunicationChannel. Writes pass straight
 * through, while the wrapper listens to the channel so incoming data is re-raised through
 * DataReceived. Errors go both to ForwardException and, as an HRESULT and message, to an optional
 * COM error handler. Explicit disposal also disposes the wrapped channel.
 */
using System;
using System.Runtime.InteropServices;
using Ace;
using Ace.Communication;

namespace DL500.Titan
{
    internal class TitanChannelWrapper : AbstractCommunicationChannel, ICommunicationChannelListener
    {
        readonly ICommunicationChannel channel;

        readonly ITitanErrorHandler handler;

        internal TitanChannelWrapper(ICommunicationChannel channel, ITitanErrorHandler handler)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // The wrapper subscribes only after the null check, so a rejected argument leaves
            // nothing registered.
            channel.AddListener(this);

            this.channel = channel;
            // handler may be null; errors then go only through ForwardException.
            this.handler = handler;
        }

        protected internal ICommunicationChannel Channel
        {
            get
            {
                return channel;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            channel.Write(buffer, offset, count);
        }

        void ICommunicationChannelListener.OnData(Object sender, CommunicationChannelDataReceivedEventArgs eventArgs)
        {
            DataReceived(eventArgs.Buffer, eventArgs.Offset, eventArgs.Count);
        }

        void ICommunicationChannelListener.OnError(Object sender, UnhandledExceptionEventArgs eventArgs)
        {
            Exception exception = eventArgs.ExceptionObject as Exception;
            // Error objects that are not Exceptions are dropped without notifying anyone.
            if (exception != null)
            {
                // GetHRForException turns the exception into an HRESULT the COM handler can read.
                int code = Marshal.GetHRForException(exception);
                String message = exception.Message;

                ForwardException(exception);

                if (handler != null)
                {
                    handler.OnError(sender, code, message);
                }
            }
        }

        protected override void Dispose(bool explicitDispose)
        {
            try
            {
                if (explicitDispose)
                {
                    IDisposable disposable = Channel as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                // finally makes the base cleanup run even if disposing the inner channel throws.
                base.Dispose(explicitDispose);
            }
        }
    }
}
