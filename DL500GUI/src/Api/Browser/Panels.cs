/*
 * Enumerates one system's panels as IPanel by adapting a lazy iterator. The Browser's panel-id
 * query runs only on the first MoveNext, and each id yields a new Panel that shares this
 * enumerator's Browser.
 */
namespace DL500GUI.Api.Browser
{
  using System.Collections.Generic;

  using DL500.Api;

  internal class Panels : BrowserChild, IPanelsEnumerator
  {
    private readonly IEnumerator<IPanel> enumerator;

    internal Panels(BrowserChild browserChild, int systemId) : 
      base(browserChild)
    {
      this.enumerator = GetPanelsEnumerator(systemId);
    }

    public IPanel Current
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

    private IEnumerator<IPanel> GetPanelsEnumerator(int systemId)
    {
      foreach (int panelId in this.Browser.SelectPanels(systemId))
      {
        yield return new Panel(this, panelId);
      }
    }
  }
}
