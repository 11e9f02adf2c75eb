/*
 * COM-visible callback receiving an error's source, numeric code and message.
 */
using System;
using System.Runtime.InteropServices;

namespace DL500.Titan
{
    [ComVisible(true)]
    public interface ITitanErrorHandler
    {
        void OnError(Object sender, Int32 errorCode, String message);
    }
}
