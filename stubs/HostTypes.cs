// Stand-in for the host program's types that WebView.dll compiles against: only the members that
// the plug-in and the stand-in host call. The host itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>Base class of an inspector that the host puts on a tab of its own.</summary>
    public abstract class Inspector2
    {
        public abstract void AddToTab(TabPage o);
        public abstract int GetOrder();
        public abstract void SetFontSize(float flSizeInPoints);
    }

    /// <summary>An inspector of responses: the host hands it the selected one, or clears it.</summary>
    public interface IResponseInspector2
    {
        HTTPResponseHeaders headers { get; set; }
        byte[] body { get; set; }
        void Clear();
    }

    /// <summary>A response's headers, by name, without regard to case.</summary>
    public class HTTPResponseHeaders
    {
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string name]
        {
            get { string value; return m_headers.TryGetValue(name, out value) ? value : String.Empty; }
            set { m_headers[name] = value; }
        }

        public bool ExistsAndContains(string name, string text)
        {
            string value;
            return m_headers.TryGetValue(name, out value) && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1;
        }
    }

    public static class Utilities
    {
        /// <summary>The charset that Content-Type names, else the body's byte-order mark, else UTF-8.</summary>
        public static Encoding getEntityBodyEncoding(HTTPResponseHeaders headers, byte[] body)
        {
            string type = headers["Content-Type"];
            int at = type.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (at > -1)
            {
                try { return Encoding.GetEncoding(type.Substring(at + 8).Split(';')[0].Trim().Trim('"')); }
                catch (ArgumentException) { }
            }
            using (StreamReader reader = new StreamReader(new MemoryStream(body), Encoding.UTF8, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }
    }
}
