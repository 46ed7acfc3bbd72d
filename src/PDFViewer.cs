/*
 * A user control that stacks a navigator toolbar, a PDF viewer filling the middle and a footer
 * link panel, and adds a Speak button that reads the viewer's text aloud through the Windows
 * speech COM voice. The constructor lets InitializeComponent build the layout, then adds the Speak
 * button and hooks two handlers: one cancels the viewer's context menu, the other shows the
 * toolbar's overflow button only while items overflow. The voice object is kept in static fields,
 * so every instance of the control shares the one created by the first Speak click.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI; // NB: Third-party library RadControls from Telerik (redistributable)
using System.Reflection;
using Fiddler;

namespace PDFView
{
    public class PDFViewer : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public PDFViewer()
        {
            InitializeComponent();

            // radPDF and radNavigator only exist after InitializeComponent, so these wiring steps
            // must come after it.
            this.radPDF.RadContextMenu.DropDownOpening += RadContextMenu_DropDownOpening;

            CommandBarButton btnSpeak = new CommandBarButton();
            btnSpeak.Text = "Speak";
            btnSpeak.ToolTipText = "Read the current selection aloud using Text-to-Speech";
            btnSpeak.Click += btnSpeak_Click;
            // If the embedded resource name does not match, GetManifestResourceStream returns null
            // and the Bitmap constructor throws, so the control cannot be built.
            btnSpeak.Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PDFView.TextToSpeech.png"));
            this.radNavigator.CommandBarElement.Rows[0].Strips[0].Items.Add(btnSpeak);

            // The overflow button starts hidden with its customize entries collapsed;
            // OverflowButton_RadPropertyChanged shows it again only when items overflow.
            this.radNavigator.DefaultStrip.OverflowButton.AddRemoveButtonsMenuItem.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
            this.radNavigator.DefaultStrip.OverflowButton.CustomizeButtonMenuItem.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
            this.radNavigator.DefaultStrip.OverflowButton.Visibility = Telerik.WinControls.ElementVisibility.Hidden;

            // When the overflow button gets shown (because of a resized window), make it visible
            // when the remaining toolbar items don't fit in the available space.
            this.radNavigator.DefaultStrip.OverflowButton.RadPropertyChanged += OverflowButton_RadPropertyChanged;
        }

        /// <summary>
        /// Created on the first Speak click and reused afterwards; typeVoice is set in the same
        /// step, so the two are either both null or both set.
        /// </summary>
        private static object oVoice = null;
        private static Type typeVoice = null;

        /// <summary>
        /// With no selection the whole document is selected first, so the button speaks everything
        /// rather than nothing. Any failure, including a missing speech component, goes to the
        /// catch and is reported instead of being thrown.
        /// </summary>
        private void btnSpeak_Click(object sender, EventArgs e)
        {
            try
            {
                string sText = "The document is empty";

                if (radPDF.Document.Selection.IsEmpty)
                {
                    radPDF.Document.Selection.SelectAll();
                }

                sText = radPDF.Document.Selection.GetSelectedText();
            
                if (oVoice == null)
                {
                    // Passing true makes an unknown ProgID throw into the catch below instead of
                    // returning null.
                    typeVoice = Type.GetTypeFromProgID("SAPI.SpVoice", true);
                    oVoice = Activator.CreateInstance(typeVoice);
                }

                // object that store the parameter
                object[] oParam = new object[] { FiddlerApplication.Prefs.GetInt32Pref("inspectors.pdfview.SpeakRate", 3) };

                // set the voice speed
                typeVoice.InvokeMember("Rate", BindingFlags.PutDispProperty, null, oVoice, oParam);

                // SpeechVoiceSpeakFlags.SVSFIsXML = 8
                // SpeechVoiceSpeakFlags.SVSFIsNotXML = 16
                // SpeechVoiceSpeakFlags.SVSFlagsAsync = 1
                oParam = new object[] { sText, 1 };
                // Flag 1 makes Speak asynchronous, so the click returns while the voice keeps
                // talking and the UI stays responsive.
                typeVoice.InvokeMember("Speak", BindingFlags.InvokeMethod, null, oVoice, oParam);
            }
            catch (Exception ex)
            {
                FiddlerApplication.ReportException(ex, "Speech API Failure", "Sorry, the Windows Speech API returned an error when directed to speak the selected text. SAPI might not be installed or configured on this PC.");
            }
        }

        // Why are we doing this rather than hiding the MenuItems in the ContextMenu?
        // Because if those items are Hidden, their shortcut is still available for use 
        // by the user, and I'm not sure how to nuke the Shortcut objects themselves.
        private void RadContextMenu_DropDownOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every opening is cancelled, so the viewer's context menu never appears.
            e.Cancel = true;
        }

        private void OverflowButton_RadPropertyChanged(object sender, Telerik.WinControls.RadPropertyChangedEventArgs e)
        {
            if (e.Property == Telerik.WinControls.RadItem.VisualStateProperty)
            {
                // The overflow state is found by looking for "HasOverflowedItems" in the new
                // visual state's text rather than by reading a separate property.
                if (!e.NewValue.ToString().Contains("HasOverflowedItems"))
                {
                    // Hide the Overflow button if all our items fit
                    this.radNavigator.DefaultStrip.OverflowButton.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
                }
                else
                {
                    // Only show all the toolbar items if we can actually fit them all!
                    this.radNavigator.DefaultStrip.OverflowButton.Visibility = Telerik.WinControls.ElementVisibility.Visible;
                }
            }

        }

        private void lnkAdvert_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            (sender as LinkLabel).LinkVisited = true;
            Fiddler.Utilities.LaunchHyperlink("http://fiddler2.com/r/?RadPDFViewer");
        }

        /// <summary>
        /// Any button other than the left one hides the footer, and nothing in this control shows
        /// it again.
        /// </summary>
        private void lnkAdvert_MouseDown(object sender, MouseEventArgs e)
        {
            // If the user right-clicks the advert, we'll hide the advert.
            if (e.Button != System.Windows.Forms.MouseButtons.Left) pnlFooter.Hide();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.radPDF = new Telerik.WinControls.UI.RadPdfViewer();
            this.radNavigator = new Telerik.WinControls.UI.RadPdfViewerNavigator();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lnkAdvert = new System.Windows.Forms.LinkLabel();
            this.pnlFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // radPDF
            // 
            this.radPDF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radPDF.EnableAnalytics = false;
            this.radPDF.Location = new System.Drawing.Point(0, 38);
            this.radPDF.Name = "radPDF";
            this.radPDF.ReadingMode = Telerik.WinControls.UI.ReadingMode.OnDemand;
            this.radPDF.Size = new System.Drawing.Size(579, 249);
            this.radPDF.TabIndex = 0;
            this.radPDF.ThumbnailsScaleFactor = 0.15F;
            // 
            // radNavigator
            // 
            this.radNavigator.AssociatedViewer = this.radPDF;
            this.radNavigator.Dock = System.Windows.Forms.DockStyle.Top;
            this.radNavigator.EnableTheming = false;
            this.radNavigator.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radNavigator.Location = new System.Drawing.Point(0, 0);
            this.radNavigator.Name = "radNavigator";
            this.radNavigator.Size = new System.Drawing.Size(579, 38);
            this.radNavigator.TabIndex = 1;
            this.radNavigator.Text = "radPdfViewerNavigator1";
            // 
            // pnlFooter
            // 
            this.pnlFooter.Controls.Add(this.lnkAdvert);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlFooter.Location = new System.Drawing.Point(0, 287);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(579, 27);
            this.pnlFooter.TabIndex = 2;
            // 
            // lnkAdvert
            // 
            this.lnkAdvert.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lnkAdvert.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Italic);
            this.lnkAdvert.LinkArea = new System.Windows.Forms.LinkArea(11, 32);
            this.lnkAdvert.Location = new System.Drawing.Point(0, 0);
            this.lnkAdvert.Name = "lnkAdvert";
            this.lnkAdvert.Size = new System.Drawing.Size(579, 27);
            this.lnkAdvert.TabIndex = 0;
            this.lnkAdvert.TabStop = true;
            this.lnkAdvert.Text = "Powered by Telerik RadControls for WinForms: 60+ UI controls that energize your " +
    "app.";
            this.lnkAdvert.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkAdvert.UseCompatibleTextRendering = true;
            this.lnkAdvert.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAdvert_LinkClicked);
            this.lnkAdvert.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lnkAdvert_MouseDown);
            // 
            // PDFViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.radPDF);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.radNavigator);
            this.Name = "PDFViewer";
            this.Size = new System.Drawing.Size(579, 314);
            this.pnlFooter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        /// <summary>
        /// Internal rather than private so the inspector in the same assembly can load documents
        /// into it and subscribe to its DataError event.
        /// </summary>
        internal RadPdfViewer radPDF;
        private RadPdfViewerNavigator radNavigator;
        private Panel pnlFooter;
        private LinkLabel lnkAdvert;
    }
}
