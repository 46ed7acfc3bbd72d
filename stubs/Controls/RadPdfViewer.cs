// Stand-in for the UI library's PDF viewer, not the library itself: PdfPig reads the document and
// each page is painted plainly, as a white sheet with its words at their places.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Telerik.WinControls.UI
{
    public enum ReadingMode { AllAtOnce, OnDemand }

    public delegate void PdfExceptionEventHandler(object sender, PdfExceptionEventArgs args);

    public class PdfExceptionEventArgs : EventArgs
    {
        public PdfExceptionEventArgs(Exception exception) { this.Exception = exception; }

        public Exception Exception { get; private set; }
    }

    public class RadPdfViewer : ScrollableControl
    {
        public RadPdfViewer()
        {
            this.AutoScroll = true;
            this.BackColor = Color.Gray;
            this.DoubleBuffered = true;
            this.RadContextMenu = new RadContextMenu(this);
            this.ContextMenuStrip = this.RadContextMenu;
        }

        public bool EnableAnalytics { get; set; }
        /// <summary>
        /// ReadingMode, ThumbnailsScaleFactor and EnableAnalytics are only stored here and change
        /// nothing: LoadDocument always reads every page at once. In the Telerik viewer,
        /// ReadingMode.OnDemand loads pages only as they are needed.
        /// </summary>
        public ReadingMode ReadingMode { get; set; }
        public float ThumbnailsScaleFactor { get; set; }
        public RadContextMenu RadContextMenu { get; private set; }
        public PdfViewerDocument Document { get; private set; }

        /// <summary>
        /// The stand-in's viewer is its own element.
        /// </summary>
        public RadPdfViewer PdfViewerElement { get { return this; } }

        /// <summary>
        /// Raised when a document cannot be read; no document is left loaded.
        /// </summary>
        public event PdfExceptionEventHandler DataError;

        public void LoadDocument(Stream oStream)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                oStream.CopyTo(ms);
                using (PdfDocument oPdf = PdfDocument.Open(ms.ToArray()))
                {
                    SetDocument(new PdfViewerDocument(oPdf, this));
                }
            }
            catch (Exception ex)
            {
                SetDocument(null);
                if (DataError != null) DataError(this, new PdfExceptionEventArgs(ex));
            }
        }

        public void UnloadDocument()
        {
            SetDocument(null);
        }

        private void SetDocument(PdfViewerDocument oDoc)
        {
            this.Document = oDoc;
            this.AutoScrollMinSize = (oDoc == null) ? Size.Empty : oDoc.Extent;
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.Document != null) this.Document.Paint(e.Graphics, this.AutoScrollPosition);
        }
    }

    /// <summary>
    /// A loaded document: each page's size and words, and the selection over its text.
    /// </summary>
    public class PdfViewerDocument
    {
        private const int iGap = 10;
        private readonly List<SizeF> arrSizes = new List<SizeF>();
        private readonly List<List<Word>> arrWords = new List<List<Word>>();

        public PdfViewerDocument(PdfDocument oPdf, Control oView)
        {
            foreach (Page oPage in oPdf.GetPages())
            {
                this.arrSizes.Add(new SizeF((float)oPage.Width, (float)oPage.Height));
                this.arrWords.Add(oPage.GetWords().ToList());
            }
            string sText = String.Join("\n", this.arrWords.Select(oWords => String.Join(" ", oWords.Select(oWord => oWord.Text))));
            this.Selection = new TextSelection(sText, oView);
        }

        public TextSelection Selection { get; private set; }

        public Size Extent
        {
            get { return new Size((int)this.arrSizes.Max(s => s.Width) + 2 * iGap, (int)this.arrSizes.Sum(s => s.Height + iGap) + iGap); }
        }

        public void Paint(Graphics g, Point ptScroll)
        {
            Brush oInk = this.Selection.IsEmpty ? Brushes.Black : SystemBrushes.HighlightText;
            FontFamily oFamily = FontFamily.GenericSansSerif;
            float fAscentPerEm = (float)oFamily.GetCellAscent(FontStyle.Regular) / oFamily.GetEmHeight(FontStyle.Regular);
            float fTop = ptScroll.Y + iGap;
            for (int i = 0; i < this.arrSizes.Count; i++)
            {
                float fLeft = ptScroll.X + iGap, fHeight = this.arrSizes[i].Height;
                g.FillRectangle(Brushes.White, fLeft, fTop, this.arrSizes[i].Width, fHeight);
                foreach (Word oWord in this.arrWords[i])
                {
                    if (!this.Selection.IsEmpty)
                    {
                        g.FillRectangle(SystemBrushes.Highlight, fLeft + (float)oWord.BoundingBox.Left, fTop + fHeight - (float)oWord.BoundingBox.Top, (float)oWord.BoundingBox.Width, (float)oWord.BoundingBox.Height);
                    }
                    // Each letter is drawn in a plain font, from its own place on the baseline.
                    using (Font oFont = new Font(oFamily, Math.Max(1f, (float)oWord.Letters[0].PointSize), GraphicsUnit.Pixel))
                    {
                        foreach (Letter oLetter in oWord.Letters)
                        {
                            g.DrawString(oLetter.Value, oFont, oInk, fLeft + (float)oLetter.StartBaseLine.X, fTop + fHeight - (float)oLetter.StartBaseLine.Y - oFont.Size * fAscentPerEm, StringFormat.GenericTypographic);
                        }
                    }
                }
                fTop += fHeight + iGap;
            }
        }
    }

    /// <summary>
    /// The selection covers either nothing or the whole text of the document.
    /// </summary>
    public class TextSelection
    {
        private readonly string sText;
        private readonly Control oView;

        public TextSelection(string sText, Control oView)
        {
            this.sText = sText;
            this.oView = oView;
            this.IsEmpty = true;
        }

        public bool IsEmpty { get; private set; }

        public void SelectAll()
        {
            this.IsEmpty = false;
            this.oView.Invalidate();
        }

        public string GetSelectedText()
        {
            return this.IsEmpty ? String.Empty : this.sText;
        }
    }

    /// <summary>
    /// The viewer's right-click menu. DropDownOpening is raised before it opens, and a cancel
    /// keeps it shut.
    /// </summary>
    public class RadContextMenu : ContextMenuStrip
    {
        public RadContextMenu(RadPdfViewer oViewer)
        {
            this.Items.Add("Select All", null, delegate { if (oViewer.Document != null) oViewer.Document.Selection.SelectAll(); });
        }

        public event CancelEventHandler DropDownOpening
        {
            add { this.Opening += value; }
            remove { this.Opening -= value; }
        }
    }
}
