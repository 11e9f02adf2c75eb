using System;
using System.Globalization;

namespace Ace.Utilities
{
    /// <summary>
    /// One line of the wire format: <c>KIND SEQ TARGET BODY</c>. KIND is 'Q' request, 'R' reply
    /// (the request's SEQ), 'F' fault (BODY "code text"), 'E' event (SEQ 0) or 'X' encrypted;
    /// TARGET is "0" (the panel), "dgp:N" or "ras:N"; BODY is a message (<see cref="WireCodec"/>).
    /// </summary>
    public sealed class Frame
    {
        public Frame(char kind, int sequence, string target, string body)
        {
            Kind = kind;
            Sequence = sequence;
            Target = target;
            Body = body ?? string.Empty;
        }

        public char Kind { get; private set; }

        public int Sequence { get; private set; }

        public string Target { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// Gets or sets whether the frame travels (or travelled) inside an 'X' frame.
        /// </summary>
        public bool Encrypted { get; set; }

        /// <summary>
        /// Reads a line (without its line end); throws <see cref="FormatException"/>.
        /// </summary>
        public static Frame Parse(string line)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            string[] parts = line.Split(new[] { ' ' }, 4);
            int sequence;
            if (parts.Length < 3 || parts[0].Length != 1 || "QRFEX".IndexOf(parts[0][0]) < 0 || parts[2].Length == 0
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out sequence))
                throw new FormatException(Resources.TheFrameIsNotValid);
            return new Frame(parts[0][0], sequence, parts[2], parts.Length > 3 ? parts[3] : null);
        }

        /// <summary>
        /// Gives the line of the frame, without its line end (an encrypted frame in clear).
        /// </summary>
        public override string ToString()
        {
            return Kind + " " + Sequence.ToString(CultureInfo.InvariantCulture) + " " + Target + " " + Body;
        }
    }
}
