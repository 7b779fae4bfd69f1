/*
 * Each test gets a new ResponseWebView placed on a fresh TabPage, then finds what it built by
 * control type: a "Loading..." label on the page and, once the inspector is first used, a
 * WebViewer whose own Label carries the status line. Show sets headers before body, in the same
 * order as the stub host's selection handler. The viewer is created only by that first use,
 * whether by showing a response or by Clear, so tests that need the browser or the header label
 * call one of them first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Fiddler;
using WebView;
using Xunit;

// Does the host's part on the inspector itself and checks what the user sees on its tab.
public class WebViewTests
{
    /// <summary>
    /// xUnit builds a new class instance per test, so no inspector or tab state carries between
    /// tests.
    /// </summary>
    readonly ResponseWebView inspector = new ResponseWebView();
    readonly TabPage page = new TabPage();

    public WebViewTests()
    {
        inspector.AddToTab(page);
    }

    /// <summary>
    /// Single() throws on zero or several matches, so these accessors also assert that exactly one
    /// such control exists.
    /// </summary>
    Label Loading { get { return page.Controls.OfType<Label>().Single(); } }
    WebViewer Viewer { get { return page.Controls.OfType<WebViewer>().Single(); } }
    Label Header { get { return Viewer.Controls.OfType<Label>().Single(); } }

    void Show(string headerLines, string body)
    {
        // Passing null headerLines leaves headers null, which is what the stub host hands over for
        // a saved file that starts with its empty line.
        HTTPResponseHeaders headers = null;
        if (headerLines != null)
        {
            headers = new HTTPResponseHeaders();
            foreach (string line in headerLines.Split('\n'))
                headers[line.Split(':')[0]] = line.Substring(line.IndexOf(':') + 1).Trim();
        }
        inspector.headers = headers;
        // Keeps a null body distinct from an empty one; RefusesWhatItCannotRender checks both
        // cases.
        inspector.body = body == null ? null : Encoding.UTF8.GetBytes(body);
    }

    [Fact]
    public void PlacesItselfOnItsTabLoadingUntilFirstUse()
    {
        Assert.Equal("WebView", page.Text);
        Assert.Equal("Loading...", Loading.Text);
        Assert.True(Loading.Visible);
        Assert.Empty(page.Controls.OfType<WebViewer>());
    }

    [Theory]
    [InlineData("Content-Type: text/html; charset=utf-8", "<b>héllo</b>", 13)]
    [InlineData("Content-Type: image/png", "\u0089PNG", 5)]
    [InlineData("Content-Type: application/javascript", "alert('<x>');", 13)]
    public void ShowsARenderableResponse(string headerLines, string body, int bytes)
    {
        Show(headerLines, body);
        Assert.Equal("Document is: " + bytes + " bytes.", Header.Text);
        Assert.False(Loading.Visible);
    }

    /// <summary>
    /// The rows cover a gzip or deflate Content-Encoding, a Flash type, an empty body, a null body
    /// and a missing headers object.
    /// </summary>
    [Theory]
    [InlineData("Content-Type: text/html\nContent-Encoding: gzip", "x")]
    [InlineData("Content-Type: text/html\nContent-Encoding: deflate", "x")]
    [InlineData("Content-Type: application/x-shockwave-flash", "x")]
    [InlineData("Content-Type: text/html", "")]
    [InlineData("Content-Type: text/html", null)]
    [InlineData(null, "<b>hi</b>")]
    public void RefusesWhatItCannotRender(string headerLines, string body)
    {
        Show(headerLines, body);
        Assert.Equal("Response cannot be rendered.", Header.Text);
        Assert.False(Loading.Visible);
    }

    [Fact]
    public void ClearsWhenNoSessionIsSelected()
    {
        Show("Content-Type: text/html", "<b>hi</b>");
        inspector.Clear();
        Assert.Equal("No session is selected.", Header.Text);
        Assert.Null(inspector.body);
    }

    [Fact]
    public void FollowsTheFontSizeOnceTheControlExists()
    {
        // Called before first use, this must not create the viewer; the second call, after Clear
        // has created it, is the one that must reach the header label.
        inspector.SetFontSize(14f);
        Assert.Empty(page.Controls.OfType<WebViewer>());
        inspector.Clear();
        inspector.SetFontSize(14f);
        Assert.Equal(14f, Header.Font.SizeInPoints);
    }

    [Fact]
    public void KeepsTheBrowserInPlace()
    {
        inspector.Clear();
        WebBrowser browser = Viewer.Controls.OfType<WebBrowser>().Single();
        // Calls WebBrowser's protected OnNavigating and OnNewWindow by reflection, so the viewer's
        // handlers run without any real navigation.
        Func<string, object, object> raise = (name, args) =>
            typeof(WebBrowser).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, new[] { args });
        WebBrowserNavigatingEventArgs away = new WebBrowserNavigatingEventArgs(new Uri("http://elsewhere.test/"), "");
        WebBrowserNavigatingEventArgs blank = new WebBrowserNavigatingEventArgs(new Uri("about:blank"), "");
        CancelEventArgs window = new CancelEventArgs();
        raise("OnNavigating", away);
        raise("OnNavigating", blank);
        raise("OnNewWindow", window);
        // Navigation to another address and new windows are cancelled, while about:blank is let
        // through.
        Assert.True(away.Cancel);
        Assert.False(blank.Cancel);
        Assert.True(window.Cancel);
    }
}
