/*
 * The printed conversation: a heading line (company, user, time) over the chat's rich text.
 */
using System.Drawing;
using DevExpress.XtraReports.UI;

namespace RalneRa.Reports
{
    public class rptAskFeroxChat : XtraReport
    {
        private ReportHeaderBand ReportHeader;
        private XRLabel lblHeading;
        private DetailBand Detail;
        private XRRichText rtfChat;

        public rptAskFeroxChat(string heading, string chatRtf)
        {
            // InitializeComponent must run first, because it creates lblHeading and rtfChat, which
            // are null until then. The heading goes in the report header band and the chat in the
            // detail band.
            InitializeComponent();
            lblHeading.Text = heading;
            rtfChat.Rtf = chatRtf;
        }

        private void InitializeComponent()
        {
            this.ReportHeader = new ReportHeaderBand();
            this.lblHeading = new XRLabel();
            this.Detail = new DetailBand();
            this.rtfChat = new XRRichText();
            //
            // lblHeading
            //
            this.lblHeading.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            this.ReportHeader.Controls.Add(this.lblHeading);
            //
            // rtfChat
            //
            this.rtfChat.Font = new Font("Segoe UI", 10F);
            this.Detail.Controls.Add(this.rtfChat);
            //
            // rptAskFeroxChat
            //
            this.Bands.Add(this.ReportHeader);
            this.Bands.Add(this.Detail);
        }
    }
}
