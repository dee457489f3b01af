/*
 * Stand-in for DevExpress WinForms reports. DevExpress's report renderer is not rebuilt: an
 * XtraReport is a list of bands holding labels and rich text, and ReportPrintTool's preview lays
 * their text out on A4 pages (drawn on bitmaps, wrapped and paged) in a plain window titled with
 * the report's DisplayName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting
{
    public class PrintPreviewExportOptions
    {
        public string DefaultFileName { get; set; }
    }

    public class ExportOptions
    {
        public PrintPreviewExportOptions PrintPreview { get; } = new PrintPreviewExportOptions();
    }
}

namespace DevExpress.XtraReports.UI
{
    public abstract class XRControl : Component
    {
        public virtual string Text { get; set; }
        public Font Font { get; set; }
    }

    public class XRLabel : XRControl
    {
    }

    /// <summary>Rich text; Text is its plain text.</summary>
    public class XRRichText : XRControl
    {
        private string _rtf;

        public string Rtf
        {
            get { return _rtf; }
            set
            {
                _rtf = value;
                using (var box = new RichTextBox())
                {
                    // Mono's RichTextBox writes a character past U+00FF as \'XXXX (four hex digits),
                    // which RTF reads as one byte and two letters; read it as the character it was.
                    box.Rtf = Regex.Replace(value ?? "", @"\\'([1-9A-F][0-9A-F]{3})",
                        m => "\\u" + Convert.ToInt32(m.Groups[1].Value, 16) + "?");
                    base.Text = box.Text;
                }
            }
        }
    }

    public class Band : Component
    {
        public List<XRControl> Controls { get; } = new List<XRControl>();
    }

    public class ReportHeaderBand : Band { }
    public class DetailBand : Band { }

    public class XtraReport : Component
    {
        public string DisplayName { get; set; }
        public ExportOptions ExportOptions { get; } = new ExportOptions();
        public List<Band> Bands { get; } = new List<Band>();
    }

    public class ReportPrintTool : IDisposable
    {
        private const int PageWidth = 794, PageHeight = 1123, Margin = 60;
        private readonly XtraReport _report;

        /// <summary>
        /// The showPrintStatus argument is ignored in this stub.
        /// </summary>
        public ReportPrintTool(XtraReport report, bool showPrintStatus) { _report = report; }

        /// <summary>The report's text laid out on A4 pages at 96 dpi.</summary>
        public List<Bitmap> RenderPages()
        {
            var pages = new List<Bitmap>();
            Bitmap page = null;
            Graphics g = null;
            float y = 0;
            using (var measure = Graphics.FromImage(new Bitmap(1, 1)))
            {
                // Controls are stacked one under another in band order, and their own positions
                // and sizes are not used, whereas DevExpress places each control at its location
                // within its band.
                foreach (XRControl control in _report.Bands.SelectMany(b => b.Controls))
                {
                    Font font = control.Font ?? SystemFonts.DefaultFont;
                    float lineHeight = font.GetHeight(measure);
                    foreach (string line in Wrap(measure, control.Text ?? "", font, PageWidth - 2 * Margin))
                    {
                        if (page == null || y + lineHeight > PageHeight - Margin)
                        {
                            g?.Dispose();
                            page = new Bitmap(PageWidth, PageHeight);
                            pages.Add(page);
                            g = Graphics.FromImage(page);
                            g.Clear(Color.White);
                            y = Margin;
                        }
                        g.DrawString(line, font, Brushes.Black, Margin, y);
                        y += lineHeight;
                    }
                    y += lineHeight / 2;
                }
            }
            g?.Dispose();
            return pages;
        }

        private static IEnumerable<string> Wrap(Graphics measure, string text, Font font, float width)
        {
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && measure.MeasureString(longer, font).Width > width)
                    {
                        yield return line;
                        line = word;
                    }
                    else line = longer;
                }
                yield return line;
            }
        }

        public void ShowPreviewDialog()
        {
            // The preview is a plain scrolling window of page images with no toolbar, so nothing
            // can be printed or exported from it, unlike the DevExpress preview window.
            using (var preview = new Form { Text = _report.DisplayName, Width = PageWidth + 60, Height = 800, StartPosition = FormStartPosition.CenterParent })
            {
                var pagesPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.DimGray };
                foreach (Bitmap page in RenderPages())
                    pagesPanel.Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(10) });
                preview.Controls.Add(pagesPanel);
                preview.ShowDialog();
            }
        }

        public void Dispose() { }
    }
}
