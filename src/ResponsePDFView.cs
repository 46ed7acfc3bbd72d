/*
 * A Fiddler response inspector that shows PDF response bodies in the PDFViewer control.
 * ScoreForSession scores a session by its MIME type or by finding "%PDF-" near the start of the
 * body. AddToTab only places a "Loading..." label; the viewer is built later by EnsureReady, so
 * AddToTab must have run before body is set. The body setter clears the viewer on an empty body,
 * shows an embedded placeholder PDF when no "%PDF-" marker is found, and otherwise loads the
 * bytes. The inspector is read-only: bDirty is always false, bReadOnly always true, and headers
 * are ignored.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Fiddler;

using System.Text;

using System.Drawing;
using Telerik.WinControls.UI;

namespace PDFView{
    public class ResponsePDFView: Inspector2, IResponseInspector2 
    {
        private Label lblLoading;
        private PDFViewer oMyView;        
        private TabPage oMyTabPage;

        public override void ShowAboutBox()
        {
            FileVersionInfo oVer = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location);
            MessageBox.Show("PDFView was built using the Telerik RadControls for WinForms.\n\n" + oVer.ToString(), "About the PDFView Inspector", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public override void AddToTab(TabPage o)
        {
            this.oMyTabPage = o;
            this.oMyTabPage.Text = "PDFView";

            this.lblLoading = new Label();
            this.lblLoading.Size = new System.Drawing.Size(150, 25);
            this.lblLoading.ForeColor = Color.Red;
            this.lblLoading.Font = new Font("Tahoma", 11);
            this.lblLoading.Location = new Point(5, 5);
            this.lblLoading.Text = "Loading...";
            this.oMyTabPage.Controls.Add(this.lblLoading);
        }

        /// <summary>
        /// Runs once per inspector and returns early after that. The label is refreshed so
        /// "Loading..." is painted before the viewer is built, then hidden once the viewer fills
        /// the tab.
        /// </summary>
        private void EnsureReady()
        {
            if (oMyView != null)
                return;

            lblLoading.Refresh();
            oMyView = new PDFViewer();
            oMyTabPage.Controls.Add(oMyView);
            oMyView.Dock = DockStyle.Fill;
            oMyView.radPDF.DataError += new PdfExceptionEventHandler(radPDF_DataError);
            lblLoading.Visible = false;
        }

        /// <summary>
        /// Reports errors raised by the viewer itself, separate from exceptions thrown by
        /// LoadDocument, which the body setter catches.
        /// </summary>
        void radPDF_DataError(object sender, PdfExceptionEventArgs args)
        {
            MessageBox.Show(args.Exception.ToString(), "Unable to load");
        }

        /// <summary>
        /// Known as: "binary sniffing".
        /// </summary>
        /// <param name="oS"></param>
        /// <returns></returns>
        public override int ScoreForSession(Session oS) 
        {
            // Bodies shorter than 128 bytes score 0 even when the MIME type is application/pdf.
            if ((null == oS.oResponse) || (null == oS.responseBodyBytes) || (oS.responseBodyBytes.Length < 128)) 
            {return 0;}
            // The MIME type is checked first; otherwise a body whose first 1024 bytes contain
            // "%PDF-", even after a few leading bytes of junk, still scores 100.
            if (oS.oResponse.MIMEType.StartsWith("application/pdf", StringComparison.OrdinalIgnoreCase)) 
            {return 100;}
            else if (MagicBytesInWindow(oS.responseBodyBytes, 1024, System.Text.Encoding.ASCII.GetBytes("%PDF-")))
            { return 100; }
            return 0;
        }

        public override int GetOrder() 
        {return 500;}

        public HTTPResponseHeaders headers
        {
            get{ return null;}
            set{}
        }

        /// <summary>
        /// Does nothing before the viewer exists, and any exception from unloading is swallowed so
        /// clearing never fails.
        /// </summary>
        public void Clear()
        {
            if (this.oMyView == null) return;
            try
            {
                if (null != this.oMyView.radPDF.Document)
                {
                    this.oMyView.radPDF.PdfViewerElement.UnloadDocument();
                }
            }
            catch (Exception) { }
        }

        public void ShowNotAPDFDocument()
        {
            EnsureReady();
            // The viewer reads its pages on demand, so the stream is left open for it.
            Stream oStr = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PDFView.NoDocument.pdf");
            oMyView.radPDF.LoadDocument(oStr);
        }

        public bool bDirty
        {
            get
            {
                return false;
            }
        }

        public bool bReadOnly
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Searches for arrMagic entirely within the first iCount bytes, with the window clamped to
        /// the data length and false returned when the magic is longer than the window. For
        /// "%%PDF-": position 0 matches '%', position 1 fails against 'P', the scan goes back to
        /// position 1, and the match is completed at position 5.
        /// </summary>
        private static bool MagicBytesInWindow(byte[] arrData, int iCount, byte[] arrMagic)
        {
            if (null == arrData) return false;
            if (iCount > arrData.Length) iCount = arrData.Length;
            if (iCount < arrMagic.Length) return false;
            // OK, can the magic fit in here working from the left?
            int iPos = 0;
            int iMagicPos = 0;
            int iMagicLength = arrMagic.Length;
            while (iPos < iCount)
            {
                if (arrData[iPos] == arrMagic[iMagicPos])
                {
                    iMagicPos++;
                    if (iMagicPos == iMagicLength) return true;
                }
                else
                {
                    // Go back to the byte after where this partial match began, so "%%PDF-" is found.
                    iPos -= iMagicPos;
                    iMagicPos = 0;
                }
                iPos++;
            }
            return false;
        }

        /// <summary>
        /// The getter always returns null, since the inspector never edits the body. The setter
        /// needs AddToTab to have run first, because EnsureReady uses the tab page and label set
        /// there.
        /// </summary>
        public byte[] body
        {
            get
            {
                return null;
            }
            set
            {
                if (null == value || value.Length < 1)
                {
                    Clear();
                }
                else if (!MagicBytesInWindow(value, 1024, System.Text.Encoding.ASCII.GetBytes("%PDF-")))
                {
                    ShowNotAPDFDocument();
                }
                else
                {
                    EnsureReady();
                    try
                    {
                        MemoryStream ms = new MemoryStream(value);
                        oMyView.radPDF.LoadDocument(ms);
                    }
                    catch (Exception ex)
                    {
                        // Load failures are reported through Fiddler rather than thrown back to
                        // the caller of the setter.
                        FiddlerApplication.ReportException(ex, "Failed to load PDF", "Failed to load the document.");
                    }
                }
            }
        }
    }
}
