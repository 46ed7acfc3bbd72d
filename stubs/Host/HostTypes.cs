// Stand-in for the host program's types, not the host itself: only the members that PDFView
// calls, written from its calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace Fiddler
{
    public abstract class Inspector2
    {
        public abstract void AddToTab(TabPage o);
        public abstract int GetOrder();

        public virtual int ScoreForSession(Session oS)
        {
            return 0;
        }

        public virtual void ShowAboutBox()
        {
        }
    }

    public interface IResponseInspector2
    {
        HTTPResponseHeaders headers { get; set; }
        byte[] body { get; set; }
        bool bDirty { get; }
        bool bReadOnly { get; set; }
        void Clear();
    }

    /// <summary>
    /// Keeps one value per header name, with names compared without regard to case, so setting a
    /// header again replaces it. Fiddler's own header collection can hold several headers with the
    /// same name.
    /// </summary>
    public class HTTPResponseHeaders : Dictionary<string, string>
    {
        public HTTPResponseHeaders() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public class ServerChatter
    {
        public HTTPResponseHeaders headers = new HTTPResponseHeaders();

        /// <summary>
        /// The Content-Type without its parameters, "" when there is none.
        /// </summary>
        public string MIMEType
        {
            get
            {
                string sType;
                if (!headers.TryGetValue("Content-Type", out sType)) return String.Empty;
                return sType.Split(';')[0].Trim();
            }
        }
    }

    public class Session
    {
        public ServerChatter oResponse = new ServerChatter();
        public byte[] responseBodyBytes;

        public Session(byte[] arrBody, string sContentType)
        {
            this.responseBodyBytes = arrBody;
            if (!String.IsNullOrEmpty(sContentType)) this.oResponse.headers["Content-Type"] = sContentType;
        }
    }

    public class Preferences : Dictionary<string, string>
    {
        public int GetInt32Pref(string sPrefName, int iDefault)
        {
            string sValue;
            int iValue;
            return (TryGetValue(sPrefName, out sValue) && Int32.TryParse(sValue, out iValue)) ? iValue : iDefault;
        }
    }

    public static class FiddlerApplication
    {
        public static readonly Preferences Prefs = new Preferences();

        public static void ReportException(Exception eX, string sTitle, string sCallerMessage)
        {
            MessageBox.Show(sCallerMessage + "\n\n" + eX.Message, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Hands the address to the desktop's opener.
        /// </summary>
        public static void LaunchHyperlink(string sURL)
        {
            try
            {
                Process.Start("xdg-open", sURL);
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Unable to open the link", sURL);
            }
        }
    }
}
