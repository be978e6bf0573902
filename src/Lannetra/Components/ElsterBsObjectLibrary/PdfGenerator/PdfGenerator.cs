namespace Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lannetra.Components.ElsterBsObjectLibrary;
    using PdfSharp.Drawing;
    using PdfSharp.Fonts;
    using PdfSharp.Pdf;

    /// <summary>
    /// Prints tax cases: the print form of a kind of case, and a PDF of a case's fields.
    /// </summary>
    public partial class PdfGenerator
    {
        private const double Margin = 50;
        private const double FontSize = 10;
        private static readonly object FontLock = new object();

        /// <summary>"path: value" for every field of a preview.</summary>
        internal static IEnumerable<string> GetFieldLines(PreviewObject preview)
        {
            return preview.Fields.Select(f => f.Key + ": " + f.Value);
        }

        /// <summary>
        /// Writes a PDF of plain text lines under a title, on as many A4 pages as they need.
        /// </summary>
        internal static void WriteTextPdf(string fileName, string title, IEnumerable<string> lines)
        {
            lock (FontLock)
            {
                // The library has no fonts of its own; the resolver that ships with it maps every
                // family to the fonts embedded in its assemblies.
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
                }
            }

            using (var document = new PdfDocument())
            {
                document.Info.Title = title;
                var titleFont = new XFont("Arial", 14, XFontStyleEx.Bold);
                var font = new XFont("Arial", FontSize);
                var lineHeight = FontSize * 1.5;
                PdfPage page = null;
                XGraphics graphics = null;
                double y = 0;
                var isTitle = true;
                try
                {
                    foreach (var line in new[] { title, string.Empty }.Concat(lines.SelectMany(Wrap)))
                    {
                        if (graphics == null || y > page.Height.Point - Margin)
                        {
                            graphics?.Dispose();
                            page = document.AddPage();
                            graphics = XGraphics.FromPdfPage(page);
                            y = Margin;
                        }

                        graphics.DrawString(line, isTitle ? titleFont : font, XBrushes.Black, new XPoint(Margin, y));
                        y += isTitle ? lineHeight * 1.5 : lineHeight;
                        isTitle = false;
                    }
                }
                finally
                {
                    graphics?.Dispose();
                }

                document.Save(fileName);
            }
        }

        /// <summary>Splits a long line into pieces that fit the page's width.</summary>
        private static IEnumerable<string> Wrap(string line)
        {
            const int Width = 90;
            line = line ?? string.Empty;
            do
            {
                yield return line.Length > Width ? line.Substring(0, Width) : line;
                line = line.Length > Width ? "    " + line.Substring(Width) : string.Empty;
            }
            while (line.Length > 0);
        }
    }
}
