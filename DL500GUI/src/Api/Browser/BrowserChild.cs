/*
 * Base for the browser object model. Every system, panel and enumerator object holds the one
 * Browser reference passed down from the object that created it.
 */
namespace DL500GUI.Api.Browser
{
  using DL500.Api;

  internal class BrowserChild
  {
    private readonly Browser browser;

    protected internal BrowserChild(Browser browser)
    {
      this.browser = browser;
    }

    protected internal BrowserChild(BrowserChild browserChild)
    {
      this.browser = browserChild.browser;
    }

    internal Browser Browser
    {
      get
      {
        return this.browser;
      }
    }
  }
}
