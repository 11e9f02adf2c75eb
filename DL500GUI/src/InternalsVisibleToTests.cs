using System.Runtime.CompilerServices;

// The dialog tests in tests/GUI reach the internal forms.
[assembly: InternalsVisibleTo("DL500Tests")]
