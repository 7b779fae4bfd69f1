/*
 * Shows a captured HTTP response body as a rendered page inside a Fiddler response inspector tab.
 * AddToTab shows a loading label, and EnsureReady builds the WebViewer only when the first body or
 * Clear arrives, then hides that label. The headers setter must run before the body setter,
 * because body reads the stored headers to choose a rendering: an image data URI, HTML-encoded
 * script, decoded text, or a blank page. IEInteropClientSite is attached to the browser as its
 * client site and hands it a fixed set of IEOptions flags.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Fiddler;


namespace WebView
{
  public class ResponseWebView : Fiddler.Inspector2, IResponseInspector2
  {
      /// <summary>
      /// Added by AddToTab and hidden by EnsureReady once the viewer takes its place.
      /// </summary>
      System.Windows.Forms.Label lblLoading;
      /// <summary>
      /// Set by AddToTab; EnsureReady dereferences it, so AddToTab must run before body or Clear.
      /// </summary>
      TabPage myTabPage = null;      
      WebViewer myControl;
      /// <summary>
      /// Decodes the body to text; EnsureReady and Clear reset it to UTF-8, and each renderable
      /// body replaces it.
      /// </summary>
      Encoding m_entityBodyEncoding;

      private void EnsureReady()
      {
          if (this.myControl != null) return;

          // Repaints the label now, so "Loading..." is drawn before the browser control is built.
          this.lblLoading.Refresh();
          this.myControl = new WebViewer();
          this.myControl.oWebOC.WebBrowserShortcutsEnabled = false;

          IOleObject oc = null;
          // Where the browser has no ActiveX instance (as under Mono) there is no client site to set.
          try { oc = this.myControl.oWebOC.ActiveXInstance as IOleObject; } catch (NotSupportedException) { }
          // Without this client site the browser never asks
          // IEInteropClientSite.IDispatchInvokeHandler for its option flags.
          if (oc != null) oc.SetClientSite(new IEInteropClientSite());
              
          this.m_entityBodyEncoding = Encoding.UTF8;

          this.myTabPage.Controls.Add(this.myControl);
          this.myControl.Dock = DockStyle.Fill;
          this.lblLoading.Visible = false;
      }

      public override void AddToTab(TabPage o)
      {
          this.myTabPage = o;          
          this.lblLoading = new Label();
          lblLoading.Size = new Size(150, 25);
          lblLoading.ForeColor = Color.Red;          
          lblLoading.Font = new Font("Tahoma", 10.0f);
          lblLoading.Location = new Point(0, 0);
          lblLoading.Text = "Loading...";
          myTabPage.Controls.Add(this.lblLoading);
          this.myTabPage.Text = "WebView";
      }

      private byte[] m_entityBody;
      public byte[] body
      {
        get { return this.m_entityBody; }
        set
        {
            // Runs first so myControl exists before any of its members are touched below.
            this.EnsureReady();
            this.m_entityBody = value;
            // A body is rendered only if it is non-empty, headers are stored, and it is neither
            // flash nor gzip- or deflate-encoded. Anything else, for example a 0-byte body or
            // headers never set, falls through to the blank page.
            if ((this.m_entityBody != null) && (this.m_entityBody.Length > 0) && (m_headers != null)
                && (!m_headers.ExistsAndContains("Content-Type","flash"))
                && (!m_headers.ExistsAndContains("Content-Encoding","gzip"))
                && (!m_headers.ExistsAndContains("Content-Encoding","deflate"))
               )
            {
                this.myControl.lblHeader.Text = "Document is: " + this.m_entityBody.Length.ToString() + " bytes.";
                this.m_entityBodyEncoding = Utilities.getEntityBodyEncoding(this.m_headers, this.m_entityBody);

                // SVG is kept out of the image branch, so it goes to the text branch and its
                // markup is loaded as a document.
                if (this.m_headers.ExistsAndContains("Content-Type", "image/") && !this.m_headers.ExistsAndContains("Content-Type", "svg"))
                {
                    // The full Content-Type value, parameters included, goes into the data URI.
                    // For example, image/png bytes become data:image/png;base64,... inside an img
                    // tag.
                    this.myControl.oWebOC.DocumentText = "<img src='data:" + m_headers["Content-Type"] + ";base64," + Convert.ToBase64String(m_entityBody) + "' />";
                }
                else
                if (this.m_headers.ExistsAndContains("Content-Type", "script"))
                {
                    // We must encode script to prevent changes to WebBrowser caused by new version of Internet Explorer.
                    this.myControl.oWebOC.DocumentText = System.Web.HttpUtility.HtmlEncode(m_entityBodyEncoding.GetString(m_entityBody));
                }
                else
                {
                    // Any other type is loaded as decoded text, and the browser interprets it as a
                    // document.
                    this.myControl.oWebOC.DocumentText = m_entityBodyEncoding.GetString(m_entityBody);
                }
            }
            else
            {
                this.myControl.lblHeader.Text = "Response cannot be rendered.";
                // about:blank is the only address that WebViewer's Navigating handler lets
                // through.
                this.myControl.oWebOC.Navigate("about:blank");
            }
        }
    }

    private HTTPResponseHeaders m_headers;
    /// <summary>
    /// The getter returns null; body reads the stored m_headers directly.
    /// </summary>
    public HTTPResponseHeaders headers
      { get { return null; } set { m_headers = value; } }

    /// <summary>
    /// Forgets the body, encoding and headers, then builds the viewer if needed and shows a blank
    /// page.
    /// </summary>
    public void Clear()
    {
      this.m_entityBody = null;
      this.m_entityBodyEncoding = Encoding.UTF8;
      this.m_headers = null;
      this.EnsureReady();
      this.myControl.lblHeader.Text = "No session is selected.";
      this.myControl.oWebOC.Navigate("about:blank");
    }

    public override void SetFontSize(float flSizeInPoints)
    {
        // Before the viewer exists, nothing is changed.
        if (null != myControl)
            this.myControl.lblHeader.Font = new Font(this.myControl.lblHeader.Font.FontFamily, flSizeInPoints);
    }

    public override int GetOrder()
    {
        return -50;
    }

    /// <summary>
    /// Always false, and bReadOnly is always true with a setter that ignores its value.
    /// </summary>
    public bool bDirty
    {
        get { return false; }
    }

    public bool bReadOnly
    {
        get { return true;  }
        set {  }
    }
  }


    /// <summary>
    /// Must be COM-visible so the browser can call it. Every IOleClientSite member returns 0 and
    /// sets any out parameter to null.
    /// </summary>
    [ComVisible(true)]
    public class IEInteropClientSite : IOleClientSite
    {
        /// <summary>
        /// The browser reads this member through the dispatch id; the result ORs the chosen
        /// IEOptions flags into one number.
        /// </summary>
        [DispId(-5512)]
        public virtual int IDispatchInvokeHandler()
        {
            return (int)(IEOptions.ShowImages | IEOptions.DisableScripts | IEOptions.DisableJava
                | IEOptions.DisableActiveXRun | IEOptions.DisableActiveXDownload | IEOptions.NoFrameDownload
                | IEOptions.DisableBehaviours | IEOptions.NoFrames | IEOptions.AlwaysOffline
                | IEOptions.DisableClientPull | IEOptions.Silent);
        }

        public int SaveObject()
        {
            return 0;
        }

        public int GetMoniker(uint dwAssign, uint dwWhichMoniker, out object ppmk)
        {
            ppmk = null;
            return 0;
        }

        public int GetContainer(out object ppContainer)
        {
            ppContainer = null;
            return 0;
        }

        public int ShowObject()
        {
            return 0;
        }

        public int OnShowWindow(int fShow)
        {
            return 0;
        }

        public int RequestNewObjectLayout()
        {
            return 0;
        }
    }

    /// <summary>
    /// Options for the Internet Explorer web browser.
    /// </summary>
    internal enum IEOptions : uint
    {
        /// <summary>
        /// The values are bit flags that are combined with OR; IDispatchInvokeHandler uses only a
        /// subset of them.
        /// </summary>
        None = 0,
        // Cache options
        NoCache = 0x00004000,
        Resync = 0x00002000,
        OfflineIfNotConnected = 0x80000000,
        AlwaysOffline = 0x10000000,
        NoFrames = 0x00080000,
        NoFrameDownload = 0x00001000,
        // ActiveX options
        DisableActiveXRun = 0x00000200,
        DisableActiveXDownload = 0x00000400,
        // Java/JavaScript options
        DisableJava = 0x00000100,
        DisableScripts = 0x00000080,
        // Sound/Media options
        HearSounds = 0x00000040,
        ShowImages = 0x00000010,
        ShowVideos = 0x00000020,
        // Character set/encoding options
        DisableCharSets = 0x00010000,
        UTF8 = 0x00040000,
        // Other
        DisableClientPull = 0x20000000,
        DisableBehaviours = 0x00008000,
        Silent = 0x40000000,
    }
}
