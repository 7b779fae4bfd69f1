// Stand-in for the host program, which is not rebuilt: a window that lists the saved responses named
// on the command line and does the host's part for the response inspectors in WebView.dll.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "Responses", Width = 900, Height = 600 };
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            ListView list = new ListView { Dock = DockStyle.Left, Width = 300, View = View.List, MultiSelect = false, HideSelection = false };
            form.Controls.Add(tabs);
            form.Controls.Add(list);
            foreach (string file in args) list.Items.Add(Load(file));

            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView.dll"));
            Inspector2[] inspectors = plugin.GetTypes()
                .Where(t => !t.IsAbstract && typeof(Inspector2).IsAssignableFrom(t) && typeof(IResponseInspector2).IsAssignableFrom(t))
                .Select(t => (Inspector2)Activator.CreateInstance(t))
                .OrderBy(i => i.GetOrder()).ToArray();
            foreach (Inspector2 inspector in inspectors)
            {
                TabPage page = new TabPage();
                tabs.TabPages.Add(page);
                inspector.AddToTab(page);
                inspector.SetFontSize(form.Font.SizeInPoints);
            }

            list.SelectedIndexChanged += delegate
            {
                Tuple<HTTPResponseHeaders, byte[]> response = list.SelectedItems.Count == 0 ? null
                    : (Tuple<HTTPResponseHeaders, byte[]>)list.SelectedItems[0].Tag;
                foreach (IResponseInspector2 inspector in inspectors)
                {
                    if (response == null) { inspector.Clear(); continue; }
                    inspector.headers = response.Item1;
                    inspector.body = response.Item2;
                }
            };
            Application.Run(form);
        }

        /// <summary>A saved response: status line, "Name: value" lines, an empty line, the body bytes.
        /// A file that starts with the empty line has no headers.</summary>
        static ListViewItem Load(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            HTTPResponseHeaders headers = null;
            string status = "";
            int pos = 0;
            while (pos < data.Length)
            {
                int eol = Array.IndexOf(data, (byte)'\n', pos);
                if (eol < 0) eol = data.Length;
                string line = Encoding.ASCII.GetString(data, pos, eol - pos).TrimEnd('\r');
                pos = eol + 1;
                if (line.Length == 0) break;
                if (headers == null) { headers = new HTTPResponseHeaders(); status = line; continue; }
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            byte[] body = data.Skip(pos).ToArray();
            return new ListViewItem(Path.GetFileName(file) + "  " + status) { Tag = Tuple.Create(headers, body) };
        }
    }
}
