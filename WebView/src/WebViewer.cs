/*
 * A user control holding a WebBrowser that fills the control under a header label. Its constructor
 * turns off navigation sounds for the whole process. The browser cancels every navigation except
 * about:blank and blocks every new window, so content arrives only by direct loads such as
 * DocumentText.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;


namespace WebView
{
	public class WebViewer : System.Windows.Forms.UserControl
    {

        #region Init and cleanup
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Internal, so ResponseWebView can load documents into it and write the header text.
        /// </summary>
        internal System.Windows.Forms.WebBrowser oWebOC;
        internal System.Windows.Forms.Label lblHeader;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Fill browser is added before the Top label so the label docks first and the browser
        /// takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.oWebOC = new System.Windows.Forms.WebBrowser();
            this.lblHeader = new System.Windows.Forms.Label();
            this.SuspendLayout();
    
            this.oWebOC.AllowWebBrowserDrop = false;
            this.oWebOC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.oWebOC.IsWebBrowserContextMenuEnabled = false;
            this.oWebOC.Location = new System.Drawing.Point(0,13);
            this.oWebOC.MinimumSize = new System.Drawing.Size (20,20);
            this.oWebOC.Name = "oWebOC";
            this.oWebOC.ScriptErrorsSuppressed = true;
            this.oWebOC.Size = new System.Drawing.Size(584, 296);
            this.oWebOC.TabIndex = 0;
            this.oWebOC.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.oWebOC_Navigating);
            this.oWebOC.NewWindow += new System.ComponentModel.CancelEventHandler(this.oWebOC_NewWindow);
    
            this.lblHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeader.Font = new System.Drawing.Font("Tahoma", 8.25f);
            this.lblHeader.Location = new System.Drawing.Point(0, 0);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(584, 13);
            this.lblHeader.TabIndex = 1;
            this.lblHeader.Text = "No document";
            this.lblHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WebViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.oWebOC);
            this.Controls.Add(this.lblHeader);
            this.Name = "WebViewer";
            this.Size = new System.Drawing.Size(584, 309);
            this.ResumeLayout(false);
        }

        #region DLL imports

        private const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;

        [DllImport("urlmon.dll", ExactSpelling = true)]
        static extern int CoInternetSetFeatureEnabled(
            int FeatureEntry,
            [MarshalAs(UnmanagedType.U4)] int dwFlags,
            bool fEnable);


        private const int SET_FEATURE_ON_PROCESS = 0x00000002;
        #endregion



        public WebViewer()
        {
            InitializeComponent();

            // suppress navigation sounds
            CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS,
                SET_FEATURE_ON_PROCESS, true);
        }

        private void oWebOC_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // DocumentText loads pass through about:blank, so they still work, while clicked links
            // and redirects are cancelled.
            if (e.Url.AbsoluteUri != "about:blank")
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Prevent visitors to create new instances of the browser
        /// </summary>
        private void oWebOC_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }
    } // \class WebViewer
}
