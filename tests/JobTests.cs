/*
 * Drives the ResponsePDFView inspector through the members a host calls (AddToTab, body, Clear,
 * ScoreForSession, GetOrder, ShowAboutBox), then checks the controls it has put into the tab.
 * Those controls are a red loading label, then a PDFViewer that holds a RadPdfViewer, a
 * RadPdfViewerNavigator, and a panel with a link. Test PDFs are built in memory with PdfPig's
 * document builder, and message boxes are closed by a timer that watches for their caption. The
 * assembly attribute makes the tests run one at a time, so one test's open windows and its change
 * to the process's PATH cannot reach another.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Fiddler;
using PDFView;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFView.Tests
{
    /// <summary>
    /// Each test joins the inspector to a tab of a shown window, as the host does.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh form, tab
        /// and inspector, and Dispose closes the form again.
        /// </summary>
        private readonly Form oForm = new Form();
        private readonly TabControl tabs = new TabControl();
        private readonly TabPage oTab = new TabPage();
        private readonly ResponsePDFView oInspector = new ResponsePDFView();

        /// <summary>
        /// The inspector is joined to its tab before the form is shown, with the tab control at 800
        /// by 600, so the viewer is laid out at a real size.
        /// </summary>
        public JobTests()
        {
            this.tabs.Size = new Size(800, 600);
            this.tabs.TabPages.Add(this.oTab);
            this.oForm.Controls.Add(this.tabs);
            this.oForm.Size = new Size(820, 640);
            this.oInspector.AddToTab(this.oTab);
            this.oForm.Show();
        }

        public void Dispose()
        {
            this.oForm.Dispose();
        }

        /// <summary>
        /// Viewer is null while the tab holds no PDFViewer yet. Pdf and Navigator use Single and so
        /// throw in that state, which means they may only be read after a body has built the
        /// viewer.
        /// </summary>
        private PDFViewer Viewer { get { return this.oTab.Controls.OfType<PDFViewer>().SingleOrDefault(); } }
        private RadPdfViewer Pdf { get { return this.Viewer.Controls.OfType<RadPdfViewer>().Single(); } }
        private RadPdfViewerNavigator Navigator { get { return this.Viewer.Controls.OfType<RadPdfViewerNavigator>().Single(); } }

        /// <summary>
        /// Builds one A4 page per string, with the text in 24-point Helvetica whose baseline starts
        /// at (50, 700) from the page's lower left, and returns the file's bytes.
        /// </summary>
        private static byte[] MakePdf(params string[] arrPages)
        {
            PdfDocumentBuilder oBuilder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont oFont = oBuilder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string sPage in arrPages)
            {
                oBuilder.AddPage(PageSize.A4).AddText(sPage, 24, new PdfPoint(50, 700), oFont);
            }
            return oBuilder.Build();
        }

        /// <summary>
        /// Runs the action, closing a message box with the caption if one opens; tells whether one did.
        /// </summary>
        private static bool ClosesMessageBox(string sCaption, Action act)
        {
            // The Tick handler runs on the UI thread, and it still fires while act is blocked,
            // because a message box runs its own modal loop, which dispatches the timer's messages
            // about every 100 ms. If act opens no box and returns at once, the timer may never
            // tick, and the result is false.
            bool bSeen = false;
            using (System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer())
            {
                oTimer.Interval = 100;
                oTimer.Tick += delegate
                {
                    foreach (Form oBox in Application.OpenForms.Cast<Form>().Where(f => f.Text == sCaption).ToList())
                    {
                        bSeen = true;
                        oBox.Close();
                    }
                };
                oTimer.Start();
                act();
            }
            return bSeen;
        }

        [Fact]
        public void PicksTheInspectorForPdfResponses()
        {
            Assert.Equal(100, this.oInspector.ScoreForSession(new Session(MakePdf("One"), "application/pdf")));
            Assert.Equal(500, this.oInspector.GetOrder());
        }

        [Theory]
        [InlineData("Application/PDF; name=x", 200, -1, 100)]
        [InlineData("", 2000, 1019, 100)]
        [InlineData("", 2000, 1020, 0)]
        [InlineData("text/plain", 300, 3, 100)]
        [InlineData("application/pdf", 127, 0, 0)]
        [InlineData("text/plain", 300, -1, 0)]
        public void ScoresByContentTypeOrSignature(string sContentType, int iLength, int iMagicAt, int iScore)
        {
            // The body is all '%' bytes, so the only signature is "%PDF-" where iMagicAt places
            // it. Traced through the cases: a type with other case and parameters still gets 100.
            // With no type, a signature at 1019 ends at byte 1023 and gets 100, while one at 1020
            // runs into byte 1024 and gets 0. A signature wins over text/plain. A 127-byte body
            // gets 0 even when the type is PDF, although 200 bytes get 100.
            byte[] arrBody = Enumerable.Repeat((byte)'%', iLength).ToArray();
            if (iMagicAt >= 0) Encoding.ASCII.GetBytes("%PDF-").CopyTo(arrBody, iMagicAt);
            Assert.Equal(iScore, this.oInspector.ScoreForSession(new Session(arrBody, sContentType)));
        }

        [Fact]
        public void TabShowsLoadingUntilTheViewerIsBuilt()
        {
            // Before any body arrives, the tab holds only the red "Loading..." label and no
            // viewer.
            Label lblLoading = this.oTab.Controls.OfType<Label>().Single();
            Assert.Equal("PDFView", this.oTab.Text);
            Assert.Equal("Loading...", lblLoading.Text);
            Assert.Equal(Color.Red, lblLoading.ForeColor);
            Assert.True(lblLoading.Visible);
            Assert.Null(this.Viewer);
        }

        [Fact]
        public void ShowsAPdf()
        {
            // A second PDF body is loaded into the same viewer rather than adding another, so
            // exactly one PDFViewer remains.
            this.oInspector.body = MakePdf("Before");
            this.oInspector.body = MakePdf("First page", "Second page");
            Assert.Single(this.oTab.Controls.OfType<PDFViewer>());
            Assert.Equal(DockStyle.Fill, this.Viewer.Dock);
            Assert.False(this.oTab.Controls.OfType<Label>().Single().Visible);
            using (Bitmap bmp = new Bitmap(this.Pdf.Width, this.Pdf.Height))
            {
                this.Pdf.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                // The page is a white sheet on a gray background, whose brightness is about 0.5,
                // so a pixel darker than 0.2 can only come from the black ink of the letters.
                Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height), i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).GetBrightness() < 0.2);
            }
            this.Pdf.Document.Selection.SelectAll();
            // The stub joins words with spaces and pages with "\n", which is why the two pages
            // read back as one line each.
            Assert.Equal("First page\nSecond page", this.Pdf.Document.Selection.GetSelectedText());
        }

        [Fact]
        public void ShowsThePlaceholderForOtherBodies()
        {
            // The signature starts at byte 1024, just past the first 1024 bytes that the scoring
            // cases accept, so the body counts as no PDF. The viewer then holds a placeholder
            // document whose text is the sentence checked below.
            this.oInspector.body = Encoding.ASCII.GetBytes(new string('x', 1024) + "%PDF-1.4");
            this.Pdf.Document.Selection.SelectAll();
            Assert.Equal("This response is not a PDF document.", this.Pdf.Document.Selection.GetSelectedText());
        }

        [Fact]
        public void ClearUnloadsTheDocument()
        {
            // An empty body before any PDF builds no viewer at all. Once a viewer exists, an empty
            // body or Clear unloads its document but leaves the viewer in place.
            this.oInspector.Clear();
            this.oInspector.body = new byte[0];
            Assert.Null(this.Viewer);

            this.oInspector.body = MakePdf("One");
            this.oInspector.body = new byte[0];
            Assert.Null(this.Pdf.Document);
            this.oInspector.body = MakePdf("One");
            this.oInspector.Clear();
            Assert.Null(this.Pdf.Document);
        }

        [Fact]
        public void ReportsAnUnreadablePdf()
        {
            // The body begins with the signature but cannot be parsed. The inspector is expected
            // to report this in a box captioned "Unable to load" and leave no document loaded.
            Assert.True(ClosesMessageBox("Unable to load", () => this.oInspector.body = Encoding.ASCII.GetBytes("%PDF-1.4\n" + new string('x', 300))));
            Assert.Null(this.Pdf.Document);
        }

        [Fact]
        public void ShowsTheAboutBox()
        {
            Assert.True(ClosesMessageBox("About the PDFView Inspector", this.oInspector.ShowAboutBox));
        }

        [Fact]
        public void SpeakSelectsTheWholeDocumentAndReportsTheSpeechFailure()
        {
            this.oInspector.body = MakePdf("Read me");
            // The Speak button is found by its text and must have an image. The test expects
            // clicking it to select the whole document and then report a failed speech call in a
            // box captioned "Speech API Failure", with the selection still in place afterwards.
            ToolStripItem btnSpeak = this.Navigator.Items.Cast<ToolStripItem>().Single(i => i.Text == "Speak");
            Assert.NotNull(btnSpeak.Image);
            Assert.True(ClosesMessageBox("Speech API Failure", btnSpeak.PerformClick));
            Assert.Equal("Read me", this.Pdf.Document.Selection.GetSelectedText());
        }

        [Fact]
        public void RightClickShowsNoMenu()
        {
            this.oInspector.body = MakePdf("One");
            // Show raises Opening, which the stub's DropDownOpening maps to, and the menu stays
            // shut only if the inspector's handler cancels it.
            this.Pdf.ContextMenuStrip.Show(this.Pdf, new Point(20, 20));
            Assert.False(this.Pdf.ContextMenuStrip.Visible);
        }

        [Fact]
        public void OverflowButtonShowsOnlyWhileItemsOverflow()
        {
            this.oInspector.body = MakePdf("One");
            CommandBarOverflowButton oOverflow = this.Navigator.DefaultStrip.OverflowButton;
            // Both customizing items of the overflow menu must be collapsed.
            Assert.Equal(ElementVisibility.Collapsed, oOverflow.AddRemoveButtonsMenuItem.Visibility);
            Assert.Equal(ElementVisibility.Collapsed, oOverflow.CustomizeButtonMenuItem.Visibility);
            // At 60 pixels wide, the tool strip moves items into its overflow. DoEvents runs the
            // pending layout, so OnStripLayout sees the overflowed items and the inspector can
            // show the overflow button. Widening back to 800 must hide it again.
            this.tabs.Width = 60;
            Application.DoEvents();
            Assert.True(this.Navigator.OverflowButton.Visible);
            this.tabs.Width = 800;
            Application.DoEvents();
            Assert.False(this.Navigator.OverflowButton.Visible);
        }

        [Fact]
        public void FooterLinkOpensTheAddressAndRightClickHidesTheFooter()
        {
            // A shell script named xdg-open is put in a fresh temporary folder, and that folder is
            // placed first on PATH. The stub's LaunchHyperlink then runs this script, which writes
            // the address it receives to xdg-open.out.
            string sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"$0.out\"\n");
            // Under Mono the high bits set the Unix mode, here 0755.
            File.SetAttributes(Path.Combine(sDir, "xdg-open"), (FileAttributes)unchecked((int)0x80000000 | (0x1ED << 16)));
            Environment.SetEnvironmentVariable("PATH", sDir + ":" + Environment.GetEnvironmentVariable("PATH"));

            this.oInspector.body = MakePdf("One");
            LinkLabel lnkAdvert = this.Viewer.Controls.OfType<Panel>().Single().Controls.OfType<LinkLabel>().Single();
            // The protected OnLinkClicked is called through reflection, as a real click on the
            // first link would call it.
            Raise(lnkAdvert, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(lnkAdvert.Links[0]));
            Assert.True(lnkAdvert.LinkVisited);
            // The script runs in its own process, which may finish after the click handler
            // returns, so the test waits up to 50 times 100 ms, that is 5 seconds, for the output
            // file.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(sDir, "xdg-open.out")); i++) Thread.Sleep(100);
            Assert.StartsWith("http://", File.ReadAllText(Path.Combine(sDir, "xdg-open.out")));

            // A right mouse press on the link must hide the panel that holds it.
            Raise(lnkAdvert, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            Assert.False(lnkAdvert.Parent.Visible);
        }

        /// <summary>
        /// Looks up a non-public instance method by name on the control's runtime type and calls it
        /// with the single event argument, raising the event as the control itself would. A name
        /// with no such method gives null here, and the call then throws.
        /// </summary>
        private static void Raise(Control oControl, string sMethod, EventArgs e)
        {
            oControl.GetType().GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oControl, new object[] { e });
        }
    }
}
