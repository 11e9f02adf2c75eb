/*
 * Test-call states: after None = 0, the members are numbered implicitly from 1 (Ready) to 10
 * (Error).
 */
namespace DL500.Utilities {
    public enum TestCallState {
        None = 0,
        Ready,
        LineFault,
        NoDialTone,
        NoHandshake,
        NoKissoff,
        CallSuccess,
        Ack,
        Handshake,
        Dialing,
        Error
    }
}
