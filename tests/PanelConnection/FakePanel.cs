/*
 * Plays a panel on the far side of a communication channel and sets up a temporary database.
 * FakePanel gathers written bytes until a newline, parses each line as a Frame and decodes its
 * body. It answers through DataReceived on a thread-pool thread, so the connection gets replies
 * the way it gets incoming data. PanelDatabase creates an .sdf file through DBProvider, inserts
 * one system and one panel, and exposes the open connection and the panel's id until Dispose
 * deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using Ace;
using Ace.Ats;
using Ace.Communication;
using Ace.Utilities;
using DL500.DB;
using DL500.DB.SqlServerCE;
using Xunit;

namespace DL500.Tests.PanelConnection
{
    /// <summary>
    /// A panel played in-process: the channel decodes each request line, keeps its BODY (pings
    /// left out) and answers it with what Answer gives (null: return.void; an AtsFaultException:
    /// a fault frame). device.getDescription is answered as an ATS2000A at protocol 7.
    /// </summary>
    internal sealed class FakePanel : AbstractCommunicationChannel
    {
        /// <summary>
        /// One ATS5 factory both decodes requests and builds replies, so both use the same message
        /// set.
        /// </summary>
        private readonly IMessageFactory factory = Protocols.GetAts5MessageFactory();
        private readonly StringBuilder input = new StringBuilder();
        private readonly List<string> requests = new List<string>();

        /// <summary>
        /// By default every request gets null, which Respond turns into return.void.
        /// </summary>
        internal Func<IMessage, IMessage> Answer = request => null;

        internal string[] Requests
        {
            // Returns a copy under the lock, because requests are added on the writing thread
            // while tests read them.
            get { lock (requests) return requests.ToArray(); }
        }

        /// <summary>
        /// Takes names and values in turn: ("return.CC", "ccID", 7, "ccState", 1280) sets ccID and
        /// ccState at index 0; an odd count throws IndexOutOfRangeException on the last name.
        /// </summary>
        internal IMessage Reply(string id, params object[] namesAndValues)
        {
            IMessage reply = factory.CreateMessage(id);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                reply.SetProperty((string)namesAndValues[i], 0, namesAndValues[i + 1]);
            return reply;
        }

        /// <summary>
        /// A connection to this panel, connected (panel id as in the database).
        /// </summary>
        internal DL500.Panel.Connection.PanelConnection Connect(int panelId)
        {
            var connection = new DL500.Panel.Connection.PanelConnection(null, 1, panelId);
            // Accepts whatever device info arrives, and fails the test if connecting does not
            // succeed.
            Assert.True(connection.Connect(this, 2000, 0, info => true));
            lock (requests)
                requests.Clear();
            return connection;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var lines = new List<string>();
            lock (input)
            {
                // A write may hold part of a line; the text after the last newline stays in the
                // builder for the next Write.
                input.Append(Encoding.UTF8.GetString(buffer, offset, count));
                string text = input.ToString();
                int end;
                while ((end = text.IndexOf('\n')) >= 0)
                {
                    lines.Add(text.Substring(0, end));
                    text = text.Substring(end + 1);
                }
                input.Clear().Append(text);
            }
            // Lines are answered outside the lock, so replying never holds the input buffer.
            foreach (string line in lines)
                Respond(Frame.Parse(line));
        }

        private void Respond(Frame request)
        {
            IMessage message = WireCodec.DecodeMessage(factory, request.Body);
            Frame reply;
            try
            {
                IMessage answer = null;
                // device.getDescription gets the fixed description and is.Alive gets return.void,
                // and neither is recorded; every other request is recorded before Answer runs, so
                // it appears in Requests even when Answer throws.
                if (message.Info.Id == "device.getDescription")
                    answer = Description();
                else if (message.Info.Id != "is.Alive")
                {
                    lock (requests)
                        requests.Add(request.Body);
                    answer = Answer(message);
                }
                // The reply keeps the request's sequence and target so that it matches its
                // request.
                reply = new Frame('R', request.Sequence, request.Target, WireCodec.EncodeMessage(answer ?? factory.CreateMessage("return.void")));
            }
            catch (AtsFaultException fault)
            {
                // An AtsFaultException from Answer becomes an 'F' frame with the exception's code
                // and message instead of a reply.
                reply = new Frame('F', request.Sequence, request.Target, WireCodec.EncodeFault(fault.Code, fault.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply + "\n");
            // The reply is delivered from the thread pool, not the writing thread, so it reaches
            // the connection after Write has returned.
            ThreadPool.QueueUserWorkItem(state => DataReceived(bytes, 0, bytes.Length));
        }

        private IMessage Description()
        {
            return Reply("device.Description",
                "sysPanelLang", 1, "device.FWID_ProductName", "ATS2000A", "device.FWID_FirmwareVersion", "PR_021.007.0000",
                "device.FWID_SerialNumber", "1A2B", "device.name", "Test",
                "SYSM_UTC_OFFSET", 1, "SYSM_DST1_MTH", 3, "SYSM_DST1_MODE", 4, "SYSM_DST2_MTH", 10, "SYSM_DST2_MODE", 4);
        }
    }

    /// <summary>
    /// A database made with the project's own schema in the temp folder, open, with one system
    /// and one panel; deleted at the end.
    /// </summary>
    internal sealed class PanelDatabase : IDisposable
    {
        /// <summary>
        /// A fresh GUID file name per instance keeps tests from sharing a database.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
        private readonly DBProvider provider = new DBProvider();

        internal PanelDatabase()
        {
            provider.Create(path, null, DBCreationDisposition.CreateNew);
            Connection = provider.CreateConnection();
            Connection.Open();
            Execute("INSERT INTO SYSTEMS (ID_INDEX, ID_NAME) VALUES (1, 'S')");
            Execute("INSERT INTO PANELS (ID_SYS, ID_INDEX, ID_MODEL) VALUES (1, 1, 'ATS2000A')");
            // ID_PANEL is not inserted, so the value the database assigned is read back.
            PanelId = Convert.ToInt32(Scalar("SELECT ID_PANEL FROM PANELS"));
        }

        internal DbConnection Connection { get; private set; }

        internal int PanelId { get; private set; }

        internal void Execute(string sql)
        {
            // Runs through ExecuteScalar and drops the result.
            Scalar(sql);
        }

        internal object Scalar(string sql)
        {
            using (DbCommand command = Connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // The connection is closed before the provider, and only then is the file deleted.
            Connection.Dispose();
            provider.Close();
            File.Delete(path);
        }
    }
}
