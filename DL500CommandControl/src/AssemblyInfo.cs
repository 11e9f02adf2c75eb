using System.Runtime.CompilerServices;

// The controllers and dialog interfaces are internal; the tests drive them with fakes.
[assembly: InternalsVisibleTo("DL500Tests")]
