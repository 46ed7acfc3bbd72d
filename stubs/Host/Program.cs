// The start: a stand-in for the host program's window, not the host itself. It loads the response
// inspectors from PDFView.dll beside it, gives each a tab and hands them a response read from a file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Fiddler
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: mono Host.exe FILE [CONTENT-TYPE]");
                Environment.Exit(2);
            }
            Application.Run(new HostForm(args[0], (args.Length > 1) ? args[1] : String.Empty));
        }
    }

    class HostForm : Form
    {
        private readonly TabControl tabInspectors = new TabControl();
        private readonly List<Inspector2> oInspectors = new List<Inspector2>();

        public HostForm(string sFile, string sContentType)
        {
            this.Size = new Size(800, 600);
            this.tabInspectors.Dock = DockStyle.Fill;
            this.Controls.Add(this.tabInspectors);
            MenuStrip mnuMain = new MenuStrip();
            mnuMain.Items.Add("&Open...", null, delegate
            {
                using (OpenFileDialog dlgOpen = new OpenFileDialog())
                {
                    if (dlgOpen.ShowDialog(this) == DialogResult.OK) LoadResponse(dlgOpen.FileName, String.Empty);
                }
            });
            mnuMain.Items.Add("&About", null, delegate { ((Inspector2)this.tabInspectors.SelectedTab.Tag).ShowAboutBox(); });
            this.Controls.Add(mnuMain);

            Assembly oAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFView.dll"));
            foreach (Type t in oAssembly.GetTypes())
            {
                if (!t.IsAbstract && typeof(Inspector2).IsAssignableFrom(t) && typeof(IResponseInspector2).IsAssignableFrom(t))
                    this.oInspectors.Add((Inspector2)Activator.CreateInstance(t));
            }
            this.oInspectors.Sort((x, y) => x.GetOrder().CompareTo(y.GetOrder()));
            foreach (Inspector2 oInspector in this.oInspectors)
            {
                TabPage oPage = new TabPage();
                oPage.Tag = oInspector;
                oInspector.AddToTab(oPage);
                this.tabInspectors.TabPages.Add(oPage);
            }
            this.Shown += delegate { LoadResponse(sFile, sContentType); };
        }

        private void LoadResponse(string sFile, string sContentType)
        {
            Session oS = new Session(File.ReadAllBytes(sFile), sContentType);
            this.Text = sFile;
            int iBest = -1;
            for (int i = 0; i < this.oInspectors.Count; i++)
            {
                int iScore = this.oInspectors[i].ScoreForSession(oS);
                Console.WriteLine(this.oInspectors[i].GetType().Name + ": " + iScore);
                if (iScore > iBest)
                {
                    iBest = iScore;
                    this.tabInspectors.SelectedIndex = i;
                }
            }
            foreach (IResponseInspector2 oInspector in this.oInspectors)
            {
                oInspector.Clear();
                oInspector.headers = oS.oResponse.headers;
                oInspector.body = oS.responseBodyBytes;
            }
        }
    }
}
