/*
 * Copies user records from the panel into the database by following a program parsed once from
 * Synchronization\UploadUsers.xml into static Task objects. Each Task holds panel requests, SQL
 * commands and a set of indexes. Run builds an UploadTaskRunner per task inside one database
 * transaction. For each index, the runner fills and sends the requests, computes command
 * parameters, then executes the SQL. Parameter values come from a tree of CommandSource objects,
 * where Switch, Pin and Card wrap an inner source, and each source yields a ValueDelegate bound to
 * the runner.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml.XPath;

using Ace;
using Ace.Ats;

using DL500.Config;
using DL500.Utilities;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Users
{
	/// <summary>
	/// Progress steps are counted so that a full run reports exactly TotalProgressCount moves.
	/// </summary>
	internal class ProcessTaskAllUsersReader : ProcessTask
	{
        private readonly DbConnection Connection;
        private readonly PanelConnection Panel;
        /// <summary>
        /// When true, the upload is skipped entirely if AreUsersModified reports no changes.
        /// </summary>
        private readonly bool synchronize;

		/// <summary>
		/// TotalProgressCount is static, so it is ready before this base call; reading it forces
		/// the tasks program to be loaded first.
		/// </summary>
		internal ProcessTaskAllUsersReader(DbConnection connection, PanelConnection panel, bool synchronize) : base(TotalProgressCount, CultureResources.GetString("TRANSFERING_USERS_FROM_PANEL_TO_DATABASE"))
		{
			Connection = connection;
			Panel = panel;
			this.synchronize = synchronize;
		}

		internal override void Run()
		{
			UserUtilities userUtilities = new UserUtilities(Panel, Connection);
			userUtilities.UploadTopSynchronizationData();

			// The early return consumes all remaining progress at once, and no transaction is
			// opened.
			if (synchronize && !userUtilities.AreUsersModified())
			{
				MoveProgress(TotalProgress);
				return;
			}
			MoveProgress(1);

			// The returned object is opaque here; it is handed back to
			// RestoreDataMissingInThePanel only after a successful commit.
			object saveMissingUsersData = userUtilities.SaveDataMissingInThePanel();
			MoveProgress(1);

			using (DbTransaction transaction = Connection.BeginTransaction())
			{
				// This flag is set only after every task and StoreSynchronizationData have
				// succeeded. Any exception leaves it false, so the finally block rolls back and
				// the exception still propagates.
				bool commited = false;
				try
				{
					foreach (Task task in tasks)
					{
						// Tasks run in document order, and each gets a runner whose DbCommands are
						// bound to this transaction.
						UploadTaskRunner taskRunner = new UploadTaskRunner(Panel, transaction, task.Requests, task.Commands);
						foreach (int index in task.Index)
						{
							taskRunner.Process(index);
							MoveProgress(1);
						}
					}
					userUtilities.StoreSynchronizationData();
					MoveProgress(1);
					commited = true;
				}
				finally
				{
					if (commited)
					{
						transaction.Commit();
						MoveProgress(1);
						// This runs only after Commit, so data saved earlier is never restored
						// after a rollback.
						userUtilities.RestoreDataMissingInThePanel(saveMissingUsersData);
					}
					else
					{
						transaction.Rollback();
					}
				}
			}
		}

		/// <summary>
		/// Static field initializers run in textual order. This field must stay above
		/// TotalProgressCount, because CalculateTotalProgressCount reads it and would otherwise see
		/// null.
		/// </summary>
		private static readonly Task[] tasks = LoadUsersUploadProgram();

		private static Task[] LoadUsersUploadProgram()
		{
			using (Stream program = new LoaderStream(@"Synchronization\UploadUsers.xml"))
			{
				return new Parser().LoadTasks(program);
			}
		}

		private static readonly int TotalProgressCount = CalculateTotalProgressCount();

		private static int CalculateTotalProgressCount()
		{
			// Example: two tasks with 10 and 5 indexes give 4 + 15 = 19. That equals Run's calls:
			// two before the loop, one per index, one after storing and one after commit.
			int count = 4; // Tasks: read top recovery data, save missing users data, store recovery data, restore missing users data

			foreach (Task task in tasks)
			{
				count += task.Index.TotalCount;
			}

			return count;
		}

		private abstract class CommandSource
		{
			protected CommandSource()
			{
			}

			/// <summary>
			/// This is called once per parameter while the runner is built; the returned delegate
			/// is evaluated again for every index.
			/// </summary>
			internal abstract ValueDelegate CreateValueCalculator(UploadTaskRunner runner);
		}

		private class Card : CommandSource
		{
			private readonly CommandSource source;

			internal Card(CommandSource source)
			{
				this.source = source;
			}

			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				// The inner calculator is built once and then called on each evaluation; its
				// result must be a byte[] or the cast throws.
				ValueDelegate parameterValue = source.CreateValueCalculator(runner);
				return delegate
				{
					byte[] s = (byte[]) parameterValue();
					return Utilities.MakeCardData(s);
				};
			}
		}

		private class UploadTaskParser
		{
			/// <summary>
			/// Requests are loaded before commands because command sources resolve request names to
			/// positions in the requests array.
			/// </summary>
			protected internal void LoadTask(XPathNavigator navigator, CreateTaskDelegate createTask)
			{
				Request[] requests = LoadRequests(navigator);
				Command[] commands = LoadCommands(navigator, requests);
				createTask(requests, commands);
			}

			/// <summary>
			/// Maps the type attribute of a param to a DbType; a name not listed here makes
			/// LoadParameters throw KeyNotFoundException.
			/// </summary>
			private readonly IDictionary<string, DbType> knownDbTypes = LoadKnownDbTypes();

			protected internal delegate void CreateTaskDelegate(Request[] requests, Command[] commands);

			private static IDictionary<string, DbType> LoadKnownDbTypes()
			{
				IDictionary<string, DbType> knownTypes = new Dictionary<string, DbType>();
				knownTypes.Add("text", DbType.String);
				knownTypes.Add("int", DbType.Int32);
				knownTypes.Add("bit", DbType.Boolean);
				knownTypes.Add("byte[]", DbType.Binary);
				return knownTypes;
			}

			/// <summary>
			/// Examples: no attribute gives null, meaning always available. "5" gives p &gt;= 5,
			/// and "3:7" gives 3 &lt;= p &lt;= 7.
			/// </summary>
			private static Predicate<int> CreateProtocolPredicate(XPathNavigator protocolAttribute)
			{
				if (protocolAttribute == null)
				{
					return null;
				}

				string protocol = protocolAttribute.Value;
				int minimumProtocol;
				if (Int32.TryParse(protocol, out minimumProtocol))
				{
					return delegate(int p)
					{
						return p >= minimumProtocol;
					};
				}

				int index = protocol.IndexOf(':');
				// index >= 1 requires at least one character before the colon, so ":7" falls
				// through to the always-false predicate.
				if (index >= 1 && Int32.TryParse(protocol.Substring(0, index), out minimumProtocol))
				{
					int maximumProtocol;
					if (Int32.TryParse(protocol.Substring(index + 1), out maximumProtocol))
					{
						return delegate(int p)
						{
							return p >= minimumProtocol && p <= maximumProtocol;
						};
					}
				}

				// Unparsable text such as "3:" or "abc" lands here, so the parameter is never
				// available and is bound to DBNull.
				return delegate(int p)
				{
					return false;
				};
			}

			private Request[] LoadRequests(XPathNavigator navigator)
			{
				List<Request> requests = new List<Request>();
				foreach (XPathNavigator request in navigator.Select("request"))
				{
					// The name attribute is later passed to panel.CreateMessage, and the same name
					// is what property sources look up.
					requests.Add(new Request(request.GetAttribute("name", String.Empty), LoadProperties(request)));
				}
				return requests.ToArray();
			}

			private RequestProperty[] LoadProperties(XPathNavigator navigator)
			{
				List<RequestProperty> list = new List<RequestProperty>();
				foreach (XPathNavigator property in navigator.Select("property"))
				{
					// The first child node of each property picks its RequestSource by element
					// name.
					list.Add(new RequestProperty(property.GetAttribute("name", String.Empty), requestSourceFactory.Create(property.SelectSingleNode("node()"))));
				}
				return list.ToArray();
			}

			private Command[] LoadCommands(XPathNavigator navigator, Request[] requests)
			{
				List<Command> list = new List<Command>();
				foreach (XPathNavigator sql in navigator.Select("sql"))
				{
					// The text of the query child becomes the SQL command text; each param under
					// the sql element becomes one parameter.
					list.Add(new Command(sql.SelectSingleNode("query").Value, LoadParameters(sql, requests)));
				}
				return list.ToArray();
			}

			private CommandParameter[] LoadParameters(XPathNavigator navigator, Request[] requests)
			{
				List<CommandParameter> list = new List<CommandParameter>();
				foreach (XPathNavigator parameter in navigator.Select("param"))
				{
					String name = parameter.GetAttribute("name", String.Empty);
					DbType type = knownDbTypes[parameter.GetAttribute("type", String.Empty)];
					XPathNavigator sizeAttribute = parameter.SelectSingleNode("@size");
					// A size of 0 means no size was given, and SetupCommandParameters then leaves
					// DbParameter.Size untouched.
					int size = sizeAttribute != null ? sizeAttribute.ValueAsInt : 0;
					XPathNavigator protocolAttribute = parameter.SelectSingleNode("@protocol");
					// The first child node of the param element selects and configures its value
					// source, possibly nested.
					CommandSource commandSource = commandSourceFactory.Create(parameter.SelectSingleNode("node()"), requests);
					list.Add(new CommandParameter(name, type, size, commandSource, CreateProtocolPredicate(protocolAttribute)));
				}
				return list.ToArray();
			}

			private readonly RequestSourceFactory requestSourceFactory = new RequestSourceFactory();
			private readonly CommandSourceFactory commandSourceFactory = new CommandSourceFactory();

			private class CommandSourceFactory
			{
				private delegate CommandSource CreateCommandSourceDelegate(XPathNavigator navigator, Request[] requests);

				private readonly IDictionary<string, Type> knownTypes = LoadKnownTypes();
				/// <summary>
				/// Maps element names to builders; switch, pin and card call Create recursively on
				/// their first child node.
				/// </summary>
				private readonly IDictionary<string, CreateCommandSourceDelegate> knownSources = new Dictionary<string, CreateCommandSourceDelegate>();

				internal CommandSourceFactory()
				{
					knownSources.Add("panel", delegate(XPathNavigator navigator, Request[] requests)
					{
						return new PanelIdentifier();
					});
					knownSources.Add("index", delegate(XPathNavigator navigator, Request[] requests)
					{
						return new Index();
					});
					knownSources.Add("property", delegate(XPathNavigator navigator, Request[] requests)
					{
						// The request attribute is turned into the position of that request, so at
						// run time the value is read from that request's reply.
						return new Property(FindRequest(requests, navigator.GetAttribute("request", String.Empty)), navigator.GetAttribute("name", String.Empty), knownTypes[navigator.GetAttribute("type", String.Empty)]);
					});
					knownSources.Add("switch", delegate(XPathNavigator navigator, Request[] requests)
					{
						// A switch wraps the source in its first child and maps its case values,
						// with an optional default.
						return new Switch(Create(navigator.SelectSingleNode("node()"), requests), LoadCases(navigator), LoadDefaultCase(navigator));
					});
					knownSources.Add("pin", delegate(XPathNavigator navigator, Request[] requests)
					{
						return new Pin(Create(navigator.SelectSingleNode("node()"), requests));
					});
					knownSources.Add("card", delegate(XPathNavigator navigator, Request[] requests)
					{
						return new Card(Create(navigator.SelectSingleNode("node()"), requests));
					});
				}

				internal CommandSource Create(XPathNavigator navigator, Request[] requests)
				{
					// Dispatches on the element name; an unknown name throws KeyNotFoundException.
					return knownSources[navigator.Name](navigator, requests);
				}

				private static IDictionary<string, Type> LoadKnownTypes()
				{
					IDictionary<string, Type> knownTypes = new Dictionary<string, Type>();
					knownTypes.Add("text", typeof (String));
					knownTypes.Add("int", typeof (int));
					knownTypes.Add("bit", typeof (bool));
					knownTypes.Add("byte[]", typeof (byte[]));
					return knownTypes;
				}

				private static int FindRequest(Request[] requests, String name)
				{
					// Returns the position of the first request with a matching name, or -1 when
					// none matches.
					return Array.FindIndex(requests, delegate(Request request)
					{
						return request.Name.Equals(name);
					});
				}

				private static IDictionary<int, int> LoadCases(XPathNavigator navigator)
				{
					IDictionary<int, int> dictionary = new Dictionary<int, int>();
					foreach (XPathNavigator xpathCase in navigator.Select("case"))
					{
						// The value attribute is the key and the element text is the result, e.g.
						// value="2" with text 7 maps 2 to 7. A repeated value makes Dictionary.Add
						// throw ArgumentException.
						int value = xpathCase.SelectSingleNode("@value").ValueAsInt;
						int result = xpathCase.ValueAsInt;
						dictionary.Add(value, result);
					}
					return dictionary;
				}

				private static int? LoadDefaultCase(XPathNavigator navigator)
				{
					// Without a default element this returns null, and unmatched keys then produce
					// a DBNull parameter.
					XPathNavigator defaultCase = navigator.SelectSingleNode("default");
					int? defaultValue = null;
					if (defaultCase != null)
					{
						defaultValue = defaultCase.ValueAsInt;
					}
					return defaultValue;
				}
			}

			private class RequestSourceFactory
			{
				private delegate RequestSource CreateRequestSourceDelegate(XPathNavigator navigator);

				/// <summary>
				/// Only the index element is recognised as a request property source.
				/// </summary>
				private readonly IDictionary<string, CreateRequestSourceDelegate> knownRequestSources = LoadKnownRequestSources();

				internal RequestSource Create(XPathNavigator navigator)
				{
					return knownRequestSources[navigator.Name](navigator);
				}

				private static IDictionary<string, CreateRequestSourceDelegate> LoadKnownRequestSources()
				{
					IDictionary<string, CreateRequestSourceDelegate> requestSources = new Dictionary<string, CreateRequestSourceDelegate>();
					requestSources.Add("index", delegate(XPathNavigator navigator)
					{
						return new RequestSourceIndex();
					});
					return requestSources;
				}
			}
		}

		private class Parser : UploadTaskParser
		{
			/// <summary>
			/// Compiled once per parser and reused for every select.
			/// </summary>
			private readonly XPathExpression selectTasks = XPathExpression.Compile("/upload-users/for");

			internal Task[] LoadTasks(Stream program)
			{
				return LoadUsersTasks(new XPathDocument(program).CreateNavigator());
			}

			private Task[] LoadUsersTasks(XPathNavigator navigator)
			{
				List<Task> tasks = new List<Task>();
				foreach (XPathNavigator task in navigator.Select(selectTasks))
				{
					// IntegerCollection parses the index attribute. Its TotalCount feeds the
					// progress total, and enumerating it drives the Process calls.
					IntegerCollection index = new IntegerCollection(task.GetAttribute("index", String.Empty));
					// index is declared inside the loop, so each callback captures the collection
					// of its own for element.
					LoadTask(task, delegate(Request[] requests, Command[] commands)
					{
						tasks.Add(new Task(index, requests, commands));
					});
				}
				return tasks.ToArray();
			}
		}

		private class Pin : CommandSource
		{
			private readonly CommandSource source;

			internal Pin(CommandSource source)
			{
				this.source = source;
			}

			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				ValueDelegate parameterValue = source.CreateValueCalculator(runner);
				return delegate
				{
					// The inner value must be a string; the encrypted result is what is bound to
					// the SQL parameter.
					String pin = (String) parameterValue();
					return EncryptDecrypt.EncryptData(pin);
				};
			}
		}

		private class Command
		{
			internal readonly String CommandText;
			internal readonly CommandParameter[] Parameters;

			internal Command(String commandText, CommandParameter[] parameters)
			{
				CommandText = commandText;
				Parameters = parameters;
			}
		}

		private class CommandParameter
		{
			internal readonly String Name;
			internal readonly DbType Type;
			internal readonly int Size;
			internal readonly CommandSource Source;
			/// <summary>
			/// Null when the param had no protocol attribute.
			/// </summary>
			private readonly Predicate<int> isAvailable;

			internal CommandParameter(String name, DbType type, int size, CommandSource source, Predicate<int> isAvailable)
			{
				Name = name;
				Type = type;
				Size = size;
				Source = source;
				this.isAvailable = isAvailable;
			}

			/// <summary>
			/// A missing predicate means the parameter is available for every protocol.
			/// </summary>
			internal bool IsAvailable(int protocol)
			{
				if (isAvailable == null)
				{
					return true;
				}
				return isAvailable(protocol);
			}
		}

		private class Index : CommandSource
		{
			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				return delegate
				{
					// Reads the index at evaluation time, so it reflects the index passed to the
					// latest Process call.
					return runner.CurrentIndex;
				};
			}
		}

		private class PanelIdentifier : CommandSource
		{
			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				return delegate
				{
					return runner.Panel.PanelId;
				};
			}
		}

		private class Property : CommandSource
		{
			private int index;
			private String name;
			private Type type;

			internal Property(int index, String name, Type type)
			{
				this.index = index;
				this.name = name;
				this.type = type;
			}

			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				return delegate
				{
					// Reads the reply stored by the most recent send of the request at this
					// position; the request must come earlier in the XML so its reply exists.
					return runner.Replies[index].GetProperty(name, 0, type);
				};
			}
		}

		private class Request
		{
			internal readonly String Name;
			internal readonly RequestProperty[] Properties;

			internal Request(String name, RequestProperty[] properties)
			{
				Name = name;
				Properties = properties;
			}
		}

		private class RequestProperty
		{
			internal readonly String Name;
			internal readonly RequestSource Source;

			internal RequestProperty(String name, RequestSource source)
			{
				Name = name;
				Source = source;
			}
		}

		private abstract class RequestSource
		{
			protected RequestSource()
			{
			}

			internal abstract OperationDelegate Setup(UploadTaskRunner runner, IMessage message, String propertyName);
		}

		private class RequestSourceIndex : RequestSource
		{
			internal override OperationDelegate Setup(UploadTaskRunner runner, IMessage message, String propertyName)
			{
				return delegate
				{
					message.SetProperty(propertyName, 0, runner.CurrentIndex);
				};
			}
		}

		private class Switch : CommandSource
		{
			private readonly CommandSource source;
			private readonly IDictionary<int, int> cases = new Dictionary<int, int>();
			private readonly int? defaultCase = null;

			internal Switch(CommandSource source, IDictionary<int, int> cases, int? defaultCase)
			{
				this.source = source;
				this.cases = cases;
				this.defaultCase = defaultCase;
			}

			internal override ValueDelegate CreateValueCalculator(UploadTaskRunner runner)
			{
				ValueDelegate parameterValue = source.CreateValueCalculator(runner);
				return delegate
				{
					// The inner value is cast to int?; a boxed value of any other type throws
					// InvalidCastException.
					int? key = (int?) parameterValue();
					if (key == null)
					{
						return defaultCase;
					}
					try
					{
						// A matching key returns its mapped value, and a missing key falls back to
						// the default, which may itself be null.
						return cases[key.Value];
					}
					catch (KeyNotFoundException)
					{
						return defaultCase;
					}
				};
			}
		}

		private class UploadTask
		{
			internal readonly Request[] Requests;
			internal readonly Command[] Commands;

			internal UploadTask(Request[] requests, Command[] commands)
			{
				Requests = requests;
				Commands = commands;
			}
		}

		private class Task : UploadTask
		{
			internal readonly IntegerCollection Index;

			internal Task(IntegerCollection index, Request[] requests, Command[] commands) : base(requests, commands)
			{
				Index = index;
			}
		}

		private class UploadTaskRunner
		{
			private readonly PanelConnection panel;
			private readonly PanelVersion panelVersion;
			/// <summary>
			/// replies lines up position for position with the task's requests, and queries with
			/// its commands.
			/// </summary>
			private readonly IMessage[] replies;
			private readonly DbCommand[] queries;

			/// <summary>
			/// These are multicast delegates, called in the order their parts were added. They stay
			/// null when nothing was added, hence the null checks in Process.
			/// </summary>
			private OperationDelegate setupRequests;
			private OperationDelegate sendRequests;
			private OperationDelegate setupQueries;

			private int index;

			internal UploadTaskRunner(PanelConnection panel, DbTransaction transaction, Request[] requests, Command[] commands)
			{
				this.panel = panel;
				// The version is captured once, so protocol availability is decided when the
				// runner is built, not per index.
				panelVersion = panel.Info.PanelVersion;
				replies = new IMessage[requests.Length];
				queries = new DbCommand[commands.Length];

				CreateRequests(requests);
				CreateCommands(transaction, commands);
			}

			internal PanelConnection Panel
			{
				get
				{
					return panel;
				}
			}

			internal PanelVersion PanelVersion
			{
				get
				{
					return panelVersion;
				}
			}

			internal int CurrentIndex
			{
				get
				{
					return index;
				}
			}

			internal IMessage[] Replies
			{
				get
				{
					return replies;
				}
			}

			internal void Process(int index)
			{
				// The index is stored first because every request and value delegate reads
				// CurrentIndex.
				this.index = index;
				try
				{
					// The order matters: request properties are set, then requests are sent, then
					// parameters are filled. Property sources read the replies just received.
					if (setupRequests != null)
					{
						setupRequests();
					}
					if (sendRequests != null)
					{
						sendRequests();
					}
					if (setupQueries != null)
					{
						setupQueries();
					}
					for (int i = 0; i < queries.Length; i++)
					{
						queries[i].ExecuteNonQuery();
					}
				}
				catch (AtsFaultException exception)
				{
					// An InvalidData fault abandons the remaining steps for this index only, and
					// Run moves on to the next index. Any other fault propagates and causes a
					// rollback.
					if (exception.Code != (int) AtsFaultCode.InvalidData)
					{
						throw;
					}
				}
			}

			private static OperationDelegate CreateSetupQueryDelegate(DbParameter parameter, ValueDelegate parameterValue)
			{
				return delegate
				{
					object o = parameterValue();
					// A null value is stored as DBNull.Value so the command can still execute.
					parameter.Value = o != null ? o : DBNull.Value;
				};

			}

			private void CreateRequests(Request[] requests)
			{
				for (int i = 0; i < requests.Length; i++)
				{
					Request r = requests[i];
					IMessage request = panel.CreateMessage(r.Name);
					// Each send delegate remembers position i so its reply lands in the matching
					// slot of replies.
					sendRequests += CreateSendRequestDelegate(request, i);

					foreach (RequestProperty property in r.Properties)
					{
						// The property setters write into this same message object, which is
						// reused for every index.
						setupRequests += property.Source.Setup(this, request, property.Name);
					}
				}
			}

			private OperationDelegate CreateSendRequestDelegate(IMessage request, int index)
			{
				return delegate
				{
					// BeginSend is immediately followed by EndSend, so each request waits for its
					// reply before the next is sent.
					replies[index] = panel.EndSend(panel.BeginSend(request, null));
				};
			}

			private void CreateCommands(DbTransaction transaction, Command[] commands)
			{
				for (int i = 0; i < commands.Length; i++)
				{
					Command command = commands[i];
					// Each command is created once, bound to the transaction, and reused for every
					// index with new parameter values.
					DbCommand sql = queries[i] = transaction.Connection.CreateCommand();
					sql.Transaction = transaction;
					sql.CommandText = command.CommandText;
					SetupCommandParameters(command.Parameters, sql);
				}
			}

			private void SetupCommandParameters(CommandParameter[] parameters, DbCommand command)
			{
				// When the panel reports no protocol, every parameter is treated as available.
				int? protocol = panelVersion.Protocol;
				foreach (CommandParameter parameter in parameters)
				{
					DbParameter result = command.CreateParameter();
					result.ParameterName = parameter.Name;
					result.DbType = parameter.Type;
					if (parameter.Size != 0)
					{
						result.Size = parameter.Size;
					}
					// The parameter is added even when unavailable, so the SQL still has a value
					// bound for that name.
					command.Parameters.Add(result);
					if (!protocol.HasValue || parameter.IsAvailable(protocol ?? Int32.MaxValue))
					{
						setupQueries += CreateSetupQueryDelegate(result, parameter.Source.CreateValueCalculator(this));
					}
					else
					{
						// This DBNull is set once, and no delegate overwrites it on later indexes.
						result.Value = DBNull.Value;
					}
				}
			}
		}
	}
}
