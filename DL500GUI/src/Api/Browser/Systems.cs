/*
 * Top-level enumerator over all systems the Browser returns. The system-id query is deferred until
 * the first MoveNext, and each id becomes a SystemX that shares the same Browser.
 */
namespace DL500GUI.Api.Browser
{
  using System.Collections.Generic;

  using DL500.Api;

  internal class Systems : BrowserChild, ISystemsEnumerator
  {
    private readonly IEnumerator<ISystem> enumerator;

    internal Systems(Browser browser) : 
      base(browser)
    {
      this.enumerator = GetSystemsEnumerator();
    }

    public ISystem Current
    {
      get
      {
        return this.enumerator.Current;
      }
    }

    public bool MoveNext()
    {
      return this.enumerator.MoveNext();
    }

    public void Reset()
    {
      this.enumerator.Reset();
    }

    private IEnumerator<ISystem> GetSystemsEnumerator()
    {
      foreach (int systemId in this.Browser.SelectSystems())
      {
        yield return new SystemX(this, systemId);
      }
    }
  }
}
