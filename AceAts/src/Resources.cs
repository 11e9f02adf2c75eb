/*
 * Supplies the fixed English texts used as exception messages across the library.
 */
namespace Ace
{
    /// <summary>
    /// The texts of the library.
    /// </summary>
    internal static class Resources
    {
        internal static string TheValueIsOutOfRange
        {
            get { return "The value is out of range."; }
        }

        internal static string TheValueIsNotSupported
        {
            // Used for a bad id, name, value, key or protocol.
            get { return "The value is not supported."; }
        }

        internal static string EmptyArrayOfBasicStamps
        {
            get { return "The array of basic stamps is empty."; }
        }

        internal static string LevelIsOutOfRange
        {
            get { return "The level is out of range."; }
        }

        internal static string BlockIndexIsOutOfRange
        {
            get { return "The block index is out of range."; }
        }

        internal static string NoResponse
        {
            // Message of the timeout that shuts a link whose ping got no reply.
            get { return "The device did not respond."; }
        }

        internal static string TheConnectionIsClosed
        {
            // Used when sending with no link and when Close fails pending requests.
            get { return "The connection is closed."; }
        }

        internal static string TheFrameIsNotValid
        {
            // Every FormatException from WireCodec carries this text.
            get { return "The frame is not valid."; }
        }

        internal static string NoEncryptionKey
        {
            get { return "No encryption key is set."; }
        }

        internal static string TheModelIsNotSet
        {
            get { return "The panel model is not set."; }
        }
    }
}
