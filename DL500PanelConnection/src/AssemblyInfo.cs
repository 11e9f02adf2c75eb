using System.Runtime.CompilerServices;

// The sessions, the synchronisation program and the controls are internal; the tests drive them
// against a panel played in-process.
[assembly: InternalsVisibleTo("DL500Tests")]
