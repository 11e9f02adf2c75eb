// An example host, not part of the product: it does the host's part and no more. It creates the
// real DL500GUI.Api.DL500Api and starts one API job per command; when the component asks for a
// panel (IApplicationControl.ConnectAcquire) it connects the panel given on the command line.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Ace.Communication;
using DL500.Api;
using DL500.Titan;

namespace DL500.Host
{
    /// <summary>
    /// One object plays every callback role the API and the socket layer ask for, so they all share
    /// the same channel, key, PIN and control state.
    /// </summary>
    internal sealed class Program : IApplicationControl, IEncryptionKeyChanged, IProgressIndicator, ITitanServerSocketEvents, ITitanErrorHandler
    {
        private const int Timeout = 5000;
        private const int Retries = 2;
        /// <summary>
        /// The keep-alive period, in milliseconds, is handed to KeepPanelAlive once the panel has
        /// called in.
        /// </summary>
        private const int KeepAlivePeriod = 30000;

        private const string Usage =
            "Host create DB SYSTEM DESCRIPTION\n" +
            "Host browse DB\n" +
            "Host delete DB SYSTEM\n" +
            "Host rights\n" +
            "Host discover HOST:PORT\n" +
            "Host add-panel DB SYSTEM [--panel HOST:PORT --pin PIN [--key KEY]]\n" +
            "Host convert DB SYSTEM PANEL FIRMWARE\n" +
            "Host edit DB SYSTEM [--panel HOST:PORT | --listen PORT] [--pin PIN] [--key KEY]";

        private readonly IDL500Api api = new DL500GUI.Api.DL500Api();
        private readonly ITitanUtilities titan = new TitanUtilities();
        private readonly List<string> arguments = new List<string>();
        private string endpoint;
        private string pin;
        // The panel's encryption key in hex, handed to SetupEncryptionKey before each connection.
        private string key;
        private string listenPort;
        /// <summary>
        /// Set only by ActivateSystem; ConnectAcquire and EncryptionKeyChanged run only after a
        /// command has activated the system.
        /// </summary>
        private IActiveSystemControl control;
        // The channel to the panel: dialled to the endpoint, or the one the panel called in on.
        private object channel;
        /// <summary>
        /// Keeps the called-in channel active; it is closed in Main together with the channel.
        /// </summary>
        private object keepAlive;

        [STAThread]
        private static int Main(string[] args)
        {
            // Exit codes: 0 for success, 2 for a usage error, and 1 for any exception, whose
            // message is printed.
            Program program = new Program();
            try
            {
                return program.Run(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // The keep-alive and the channel outlive every command, so they are closed here on
                // every exit path.
                program.titan.CloseObject(program.keepAlive);
                program.titan.CloseObject(program.channel);
            }
        }

        private int Run(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // An option is taken only when a value follows it; a trailing "--pin" with nothing
                // after it ends up as a plain argument.
                if (args[i] == "--panel" && i + 1 < args.Length)
                    endpoint = args[++i];
                else if (args[i] == "--pin" && i + 1 < args.Length)
                    pin = args[++i];
                else if (args[i] == "--key" && i + 1 < args.Length)
                    key = args[++i];
                else if (args[i] == "--listen" && i + 1 < args.Length)
                    listenPort = args[++i];
                else
                    arguments.Add(args[i]);
            }

            // Options are removed first, so the key is the command word plus the number of
            // positional words; "edit db 3 --listen 9000" becomes "edit 3", and any other count
            // falls to the usage text.
            string command = arguments.Count > 0 ? arguments[0] + " " + arguments.Count : "";
            switch (command)
            {
                case "create 4":
                    api.CreateSystem(arguments[1], null, Number(2), arguments[3]);
                    Console.WriteLine("System {0} created.", Number(2));
                    break;
                case "browse 2":
                    Browse(arguments[1]);
                    break;
                case "delete 3":
                    api.DeleteSystem(arguments[1], null, Number(2));
                    Console.WriteLine("System {0} deleted.", Number(2));
                    break;
                case "rights 1":
                    Rights();
                    break;
                case "discover 2":
                    endpoint = arguments[1];
                    // Discover needs a channel, so the endpoint argument is stored and dialled
                    // first.
                    Print(api.Discover(Dial(), Timeout, Retries));
                    break;
                case "add-panel 3":
                    AddPanel();
                    break;
                case "convert 5":
                    Convert();
                    break;
                case "edit 3":
                    Edit();
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            return 0;
        }

        private int Number(int position)
        {
            // A non-numeric argument throws here; Main reports the exception and returns 1.
            return int.Parse(arguments[position]);
        }

        private void Browse(string database)
        {
            IDBBrowser browser = api.Browse(database, null);
            try
            {
                ISystemsEnumerator systems = browser.EnumSystems();
                while (systems.MoveNext())
                {
                    Console.WriteLine("System {0}: {1}", systems.Current.Index, systems.Current.Name);
                    IPanelsEnumerator panels = systems.Current.EnumPanels();
                    while (panels.MoveNext())
                        Console.WriteLine("  Panel {0}: {1}", panels.Current.Index, panels.Current.Name);
                }
            }
            finally
            {
                // The browser is closed even when enumeration throws.
                browser.Close();
            }
        }

        private void Rights()
        {
            ISecurityMenuGroupsEnumerator groups = api.EnumSecurityMenuGroups();
            while (groups.MoveNext())
                Console.WriteLine("Group {0}: {1} (in {2})", groups.Current.GroupId, groups.Current.Name, groups.Current.ParentGroup);
            ISecurityMenuItemsEnumerator items = api.EnumSecurityMenuItems();
            while (items.MoveNext())
                Console.WriteLine("Item {0}: {1} (in {2})", items.Current.Id, items.Current.Name, items.Current.GroupId);
        }

        private static void Print(IDeviceDiscoveryData info)
        {
            if (info == null)
            {
                Console.WriteLine("No panel found.");
                return;
            }
            Console.WriteLine("Model: {0}\nVersion: {1}\nSerial number: {2}\nLanguage: {3}\nName: {4}\nEncryption: {5}\nMAC address: {6}",
                info.Model, info.Version, info.SerialNumber, info.Language, info.Name, info.EncryptionMode, info.MacAddress);
        }

        private void AddPanel()
        {
            IDBEditor editor = api.OpenSystem(arguments[1], null, Number(2));
            try
            {
                int index;
                // Without --panel, an offline panel record is created and no connection is made.
                if (endpoint == null)
                {
                    index = editor.CreatePanel();
                }
                else
                {
                    // The online panel is added to the active system, then connected and synchronised.
                    control = editor.ActivateSystem(this);
                    IDeviceDiscoveryData info = api.Discover(Dial(), Timeout, Retries);
                    Print(info);
                    // An unanswered discovery leaves without adding a panel; the finally block
                    // still closes the editor.
                    if (info == null)
                        return;
                    // With a key the panel is added offline, then synchronised through ConnectAcquire,
                    // which sets the key before it connects.
                    index = editor.CreateOnlinePanel(info, channel, pin, Timeout, Retries, this, key == null);
                    // A result of -1 means no panel was added, so synchronisation is skipped.
                    if (key != null && index != -1)
                        control.Synchronize(index, SynchronizeMaster.Database, this, true);
                }
                if (index == -1)
                    Console.WriteLine("No panel added.");
                else
                    Console.WriteLine("Panel {0} added.", index);
            }
            finally
            {
                editor.Close();
            }
        }

        private void Convert()
        {
            IDBEditor editor = api.OpenSystem(arguments[1], null, Number(2));
            try
            {
                // The conversion refreshes the panel in the active system.
                control = editor.ActivateSystem(this);
                editor.Convert(Number(3), arguments[4]);
                Console.WriteLine("Panel {0} converted to {1}.", Number(3), arguments[4]);
            }
            finally
            {
                editor.Close();
            }
        }

        private void Edit()
        {
            IDBEditor editor = api.OpenSystem(arguments[1], null, Number(2));
            ITitanServerSocket listener = null;
            try
            {
                // Active, the window's online commands ask ConnectAcquire for the panel.
                if (endpoint != null || listenPort != null)
                    control = editor.ActivateSystem(this);
                if (listenPort != null)
                {
                    // The program serves as both the accept handler and the error handler of the
                    // listener.
                    listener = titan.CreateServerSocket(this, this);
                    listener.Listen(int.Parse(listenPort), 1);
                    Console.WriteLine("Listening on port {0}.", listenPort);
                }
                editor.ShowEditor(Environment.UserName, null, this);
            }
            finally
            {
                titan.CloseObject(listener);
                editor.Close();
            }
        }

        // Opens a new channel to the panel endpoint HOST:PORT.
        private object Dial()
        {
            // Each dial replaces the previous channel, and ConnectAcquire dials once per online
            // job.
            titan.CloseObject(channel);
            channel = null;
            // The last colon splits the port from the host, so the endpoint must be in HOST:PORT
            // form.
            int colon = endpoint.LastIndexOf(':');
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1)));
            }
            catch (Exception)
            {
                // When the connect fails the socket is closed and the exception goes on to the
                // caller; channel stays null.
                socket.Close();
                throw;
            }
            channel = new TcpCommunicationChannel(socket);
            return channel;
        }

        #region IApplicationControl

        // Connects the panel before an online job; a returned text refuses the job.
        string IApplicationControl.ConnectAcquire(IActiveSystemControl sender, int panel)
        {
            // In listen mode the panel supplies the channel through Accept, so nothing is dialled
            // and a job started before the call-in is refused.
            if (listenPort != null)
            {
                if (channel == null)
                    return "The panel has not called in yet.";
            }
            else
            {
                Dial();
            }
            // The key has to be set up before Connect, so the session is opened with it.
            if (key != null)
                sender.SetupEncryptionKey(panel, key);
            sender.Connect(panel, channel, Timeout, Retries);
            // The PIN is applied only after the connection is made; returning null then accepts
            // the job.
            sender.SetUser(panel, pin);
            return null;
        }

        void IApplicationControl.ConnectRelease(IActiveSystemControl sender, int panel)
        {
            // The connection stays open until it is disconnected or the editor closes.
        }

        void IApplicationControl.ConnectionState(IActiveSystemControl sender, int panel, bool online)
        {
            // Connection changes are only reported; no state is kept.
            Console.WriteLine("Panel {0} {1}.", panel, online ? "online" : "offline");
        }

        #endregion

        void IEncryptionKeyChanged.EncryptionKeyChanged(int panel, int keyCounter, string key1, string key2, string key3, string key4)
        {
            // The panel's new key is passed on to the active system first, then printed as hex
            // digits so a later run can pass it back with --key.
            control.ChangeEncryptionKey(panel, keyCounter, key1, key2, key3, key4);
            // The key a host started later is given (--key).
            Console.WriteLine("Panel {0} key: {1}", panel,
                BitConverter.ToString((byte[])titan.ConvertPasswordToEncryptionKey(keyCounter, key1, key2, key3, key4)).Replace("-", ""));
        }

        void IProgressIndicator.Progress(int percent, string message)
        {
            Console.WriteLine("{0,3}% {1}", percent, message);
        }

        #region Titan

        void ITitanServerSocketEvents.Accept(ITitanServerSocket sender, object socket)
        {
            // A panel calling in replaces the current channel and gets a keep-alive, so
            // ConnectAcquire in listen mode uses this channel.
            channel = titan.OpenChannel(socket, this);
            keepAlive = titan.KeepPanelAlive(api, channel, KeepAlivePeriod);
            Console.WriteLine("The panel called in.");
        }

        void ITitanErrorHandler.OnError(object sender, int errorCode, string message)
        {
            // The error code is printed as eight hexadecimal digits.
            Console.Error.WriteLine("Error 0x{0:X8}: {1}", errorCode, message);
        }

        #endregion
    }
}
