/*
 * Presents one panel, identified by its database id, as IPanel. Index and Name are queried through
 * the shared Browser on every read rather than stored, so they reflect current data.
 */
namespace DL500GUI.Api.Browser
{
  using System;

  using DL500.Api;

  internal class Panel : BrowserChild, IPanel
  {
    private readonly int panelId;

    internal Panel(BrowserChild browserChild, int panelId)
      : base(browserChild)
    {
      this.panelId = panelId;
    }

    public int Index
    {
      get
      {
        return this.Browser.SelectPanelIndex(panelId);
      }
    }

    public string Name
    {
      get
      {
        return this.Browser.SelectPanelName(panelId);
      }
    }

  }
}
