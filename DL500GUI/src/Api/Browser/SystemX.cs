/*
 * Presents one system by its id. Index and Name are queried from the shared Browser on each
 * access, and EnumPanels returns a new Panels enumerator over this system's panels.
 */
namespace DL500GUI.Api.Browser
{
  using System;

  using DL500.Api;

  internal class SystemX : BrowserChild, ISystem
  {
    private readonly int systemId;

    internal SystemX(BrowserChild browserChild, int systemId) : 
      base(browserChild)
    {
      this.systemId = systemId;
    }

    public int Index
    {
      get
      {
        return this.Browser.SelectSystemIndex(systemId);
      }
    }

    public string Name
    {
      get
      {
        return this.Browser.SelectSystemName(systemId);
      }
    }

    public IPanelsEnumerator EnumPanels()
    {
      return new Panels(this, systemId);
    }
  }
}
