/*
 * Builds a PDF of a cutting plan in one pass. Save installs a font resolver, then feeds a
 * PageWriter the title and figures, one card per layout, the unplaced parts and the settings, in
 * that order. PageWriter keeps the current page, its graphics and a running top offset, and opens
 * a new A4 page whenever a block would cross the bottom margin. Each strip is drawn by
 * LayoutRenderer onto a PdfCanvas wrapping the page's graphics, and every font request resolves to
 * DejaVu Sans files found on disk.
 */
using System.Globalization;
using CutPlanner.Domain;
using CutPlanner.IO.Rendering;
using CutPlanner.IO.Resources;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace CutPlanner.IO.Export;

/// <summary>
/// Writes the cutting maps to PDF: the plan's figures, one card per layout with its strip drawn to
/// scale by <see cref="LayoutRenderer"/> and its parts with offset and stop, the unplaced parts and
/// the calculation settings.
/// </summary>
public static class PdfExporter
{
    private const string FontFamily = "DejaVu Sans";
    private const double Margin = 40d;
    private const double StripHeight = 36d;
    private const double LineHeight = 13d;

    /// <summary>
    /// Throws <see cref="InvalidOperationException"/> with <see cref="Strings.PdfFontMissing"/> when
    /// the system has no font with Cyrillic letters to embed.
    /// </summary>
    public static void Save(CuttingPlan plan, CuttingTask task, string path, string? projectName)
    {
        // This must run before any XFont is made, since PDFsharp resolves fonts through its
        // process-wide resolver; a missing font fails here, before anything is written to path.
        SystemFontResolver.Install();
        using var document = new PdfDocument();
        document.Info.Title = projectName ?? Strings.CuttingPatterns;
        // Nothing is drawn yet: the writer opens the first page on its first Line call.
        var writer = new PageWriter(document);
        var unit = task.Settings.DisplayUnit;
        var stats = plan.Statistics;

        // The title at size 15 advances the top by 21 points, the larger of 13 and 15 + 6.
        writer.Line(projectName is null ? Strings.CuttingPatterns : $"{Strings.CuttingPatterns} — {projectName}", 15d, bold: true);
        writer.Line(Format(Strings.PdfDate, DateTime.Now.ToString("g", CultureInfo.CurrentCulture)));
        writer.Gap();
        writer.Line(Format(Strings.PdfUtilization, stats.UtilizationPercent.ToString("0.##", CultureInfo.CurrentCulture)));
        writer.Line(Format(Strings.PdfWaste, Describe(stats.WasteLength, unit), stats.WastePercent.ToString("0.##", CultureInfo.CurrentCulture)));
        writer.Line(Format(Strings.PdfUsableRemnant, Describe(stats.UsableRemnantLength, unit)));
        writer.Line(Format(Strings.PdfStockAndPatterns, stats.StockCount, stats.PatternCount, stats.CutCount));
        writer.Line(Format(Strings.PdfCost, stats.TotalCost.ToString("0.##", CultureInfo.CurrentCulture)));

        // Rows of all layouts are grouped by pattern name once; a name with no rows gives an empty
        // group rather than an error.
        var rows = CutListRow.Build(plan).ToLookup(row => row.Pattern);
        for (var index = 0; index < plan.Layouts.Count; index++)
        {
            var layout = plan.Layouts[index];
            // Each card finds its rows under the name PatternName gives this layout's index.
            var pattern = CutListRow.PatternName(index);
            var parts = rows[pattern].ToList();
            // A card is kept on one page: header, strip, summary, the table head and its rows.
            writer.Gap();
            // Example: three parts reserve 13 × (3 + 4) + 36 = 127 points; if that does not fit
            // above the bottom margin, the whole card starts on a new page.
            writer.Reserve(LineHeight * (parts.Count + 4) + StripHeight);
            // The ×n suffix appears only when the layout is repeated more than once.
            writer.Line(Format(Strings.PdfLayoutHeader, pattern,
                layout.Repetitions > 1 ? $" ×{layout.Repetitions}" : string.Empty,
                task.DisplayNameFor(layout.MaterialId), layout.Stock.Length.ToString(unit), UnitText(unit),
                layout.Stock.IsRemnant ? Strings.RemnantSuffix : string.Empty), bold: true);
            writer.Strip(layout, unit);
            writer.Line(Format(Strings.PdfLayoutSummary, layout.Parts.Count, layout.UsedLength.ToString(unit),
                UnitText(unit), layout.UsableRemnant.ToString(unit), layout.Waste.ToString(unit)));
            writer.Columns(bold: true, Strings.NumberSign, Strings.Length, Strings.Label, Strings.Offset, Strings.Stop);
            foreach (var row in parts)
            {
                writer.Columns(bold: false, row.Position.ToString(CultureInfo.CurrentCulture), row.PartLength.ToString(unit),
                    row.Label ?? string.Empty, row.Offset.ToString(unit), row.StopPosition.ToString(unit));
            }
        }

        // The section is left out when the plan has no unplaced parts.
        if (plan.Unplaced.Count > 0)
        {
            writer.Gap();
            writer.Line(Strings.NotPlaced, bold: true);
            foreach (var unplaced in plan.Unplaced)
            {
                var label = string.IsNullOrWhiteSpace(unplaced.Part.Label) ? string.Empty : $" — {unplaced.Part.Label}";
                writer.Line($"{Describe(unplaced.Part.Length, unit)} × {unplaced.Quantity}{label}");
            }
        }

        var settings = task.Settings;
        writer.Gap();
        writer.Line(Strings.CalculationSettings, bold: true);
        writer.Line(Format(Strings.PdfSettings, settings.Kerf.ToString(unit), settings.TrimStart.ToString(unit),
            settings.TrimEnd.ToString(unit), settings.MinUsableRemnant.ToString(unit), UnitText(unit), settings.Goal));

        // The last page's graphics is disposed before the document is saved, so its drawing is
        // complete.
        writer.Close();
        document.Save(path);
    }

    /// <summary>
    /// Placeholders are filled in the user's current culture.
    /// </summary>
    private static string Format(string format, params object[] values) =>
        string.Format(CultureInfo.CurrentCulture, format, values);

    private static string Describe(Length length, LengthUnit unit) => $"{length.ToString(unit)} {UnitText(unit)}";

    /// <summary>
    /// A unit outside these five gets no symbol.
    /// </summary>
    private static string UnitText(LengthUnit unit) => unit switch
    {
        LengthUnit.Millimetre => "мм",
        LengthUnit.Centimetre => "см",
        LengthUnit.Metre => "м",
        LengthUnit.Inch => "\"",
        LengthUnit.Foot => "ft",
        _ => string.Empty,
    };

    /// <summary>Lays lines from the top of an A4 page down, and starts a new page when one is full.</summary>
    private sealed class PageWriter(PdfDocument document)
    {
        /// <summary>
        /// One share of the usable width per column, summing to 1; Columns therefore takes at most
        /// five cells.
        /// </summary>
        private static readonly double[] ColumnShares = [0.08, 0.18, 0.38, 0.18, 0.18];
        /// <summary>
        /// page, graphics and top describe where the next line goes; NewPage resets all three
        /// together.
        /// </summary>
        private PdfPage? page;
        private XGraphics? graphics;
        private double top;

        /// <summary>
        /// Drawing opens the first page lazily when none exists yet.
        /// </summary>
        private XGraphics Graphics => graphics ?? NewPage();

        /// <summary>
        /// Reserve runs before every draw, so page is set when this is read; the margin is taken
        /// off both sides.
        /// </summary>
        private double Width => (page?.Width.Point ?? 0d) - 2 * Margin;

        public void Reserve(double height)
        {
            // A first call, or a block that would end below the bottom margin, starts a new page.
            if (graphics is null || top + height > page!.Height.Point - Margin)
            {
                NewPage();
            }
        }

        /// <summary>
        /// Only moves the top by half a line; the next Reserve decides whether a new page is
        /// needed.
        /// </summary>
        public void Gap() => top += LineHeight / 2;

        public void Line(string text, double size = 9d, bool bold = false)
        {
            Reserve(size + 4d);
            Graphics.DrawString(text, Font(size, bold), XBrushes.Black,
                new XRect(Margin, top, Width, size + 4d), XStringFormats.TopLeft);
            // A line advances by at least a full line height: size 9 gives 15 points, size 15
            // gives 21.
            top += Math.Max(LineHeight, size + 6d);
        }

        public void Columns(bool bold, params string[] cells)
        {
            Reserve(LineHeight);
            var left = Margin;
            for (var index = 0; index < cells.Length; index++)
            {
                // On A4 the usable width is roughly 515 points, so the label column gets about 196
                // of them.
                var width = Width * ColumnShares[index];
                Graphics.DrawString(cells[index], Font(8.5d, bold), XBrushes.Black,
                    new XRect(left, top, width, LineHeight), XStringFormats.TopLeft);
                left += width;
            }

            top += LineHeight;
        }

        public void Strip(CutLayout layout, LengthUnit unit)
        {
            Reserve(StripHeight + 4d);
            // The renderer gets a rectangle the full text width and 36 points high at the current
            // top; 4 more points separate it from the next line.
            LayoutRenderer.Render(layout, unit, new LayoutRect(Margin, top, Width, StripHeight), new PdfCanvas(Graphics));
            top += StripHeight + 4d;
        }

        public void Close() => graphics?.Dispose();

        private XGraphics NewPage()
        {
            // The previous page's graphics is disposed before the next page is added.
            graphics?.Dispose();
            page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            graphics = XGraphics.FromPdfPage(page);
            top = Margin;
            return graphics;
        }

        /// <summary>
        /// A new font object per call; its family name is resolved by SystemFontResolver.
        /// </summary>
        private static XFont Font(double size, bool bold) =>
            new(FontFamily, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
    }

    /// <summary>The renderer's canvas over a PDF page, in the same roles as the window's strip.</summary>
    private sealed class PdfCanvas(XGraphics graphics) : ILayoutCanvas
    {
        public void Fill(LayoutPaint paint, LayoutRect rect) =>
            graphics.DrawRectangle(new XSolidBrush(Colour(paint)), ToRect(rect));

        public void Stroke(LayoutPaint paint, LayoutRect rect, double thickness) =>
            graphics.DrawRectangle(new XPen(Colour(paint), thickness), ToRect(rect));

        public void Text(string text, LayoutRect bounds, double fontSize, LayoutPaint paint)
        {
            var font = new XFont(FontFamily, fontSize, XFontStyleEx.Regular);
            // The state is saved so the clip set below is undone by Restore and does not cut later
            // drawing.
            var state = graphics.Save();
            // Text that does not fit the part is cut at its edges, as on screen.
            graphics.IntersectClip(ToRect(bounds));
            var y = bounds.Y;
            // Each line is drawn fontSize + 2 points below the previous one; lines past the bounds
            // are clipped away.
            foreach (var line in text.Split('\n'))
            {
                graphics.DrawString(line, font, new XSolidBrush(Colour(paint)),
                    new XRect(bounds.X, y, bounds.Width, fontSize + 2d), XStringFormats.TopLeft);
                y += fontSize + 2d;
            }

            graphics.Restore(state);
        }

        private static XRect ToRect(LayoutRect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

        /// <summary>
        /// Waste and any role not listed fall to the default arm.
        /// </summary>
        private static XColor Colour(LayoutPaint paint) => paint switch
        {
            LayoutPaint.Part => XColor.FromArgb(198, 222, 245),
            LayoutPaint.PartBorder => XColor.FromArgb(52, 97, 148),
            LayoutPaint.Remnant => XColor.FromArgb(205, 235, 196),
            LayoutPaint.RemnantBorder => XColor.FromArgb(70, 135, 60),
            LayoutPaint.Text => XColors.Black,
            _ => XColor.FromArgb(225, 225, 225),
        };
    }

    /// <summary>Finds DejaVu Sans among the system's fonts and hands its files to PDFsharp.</summary>
    private sealed class SystemFontResolver : IFontResolver
    {
        /// <summary>
        /// Folders are searched in this order and the first holding the file wins; a special folder
        /// the system lacks comes back as an empty string and is filtered out in Find.
        /// </summary>
        private static readonly string[] FontFolders =
        [
            "/usr/share/fonts",
            "/usr/local/share/fonts",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "fonts"),
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            "/Library/Fonts",
        ];

        /// <summary>
        /// Serializes Install, so concurrent exports do not both search and set the resolver.
        /// </summary>
        private static readonly object Gate = new();
        private readonly string regular;
        private readonly string bold;

        private SystemFontResolver(string regular, string bold)
        {
            this.regular = regular;
            this.bold = bold;
        }

        /// <summary>PDFsharp takes one resolver for the process, so it is set on the first export.</summary>
        public static void Install()
        {
            lock (Gate)
            {
                // When already installed, the search is not repeated; a resolver of another type
                // is replaced.
                if (GlobalFontSettings.FontResolver is SystemFontResolver)
                    return;

                var regular = Find("DejaVuSans.ttf")
                    ?? throw new InvalidOperationException(Strings.PdfFontMissing);
                // Without a bold file the regular one serves both, and ResolveTypeface then asks
                // for simulated bold.
                GlobalFontSettings.FontResolver = new SystemFontResolver(regular, Find("DejaVuSans-Bold.ttf") ?? regular);
            }
        }

        /// <summary>
        /// Every family name maps to the same files, and the face name handed back is the file path
        /// that GetFont reads; italic is always simulated when asked for.
        /// </summary>
        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new(isBold && bold != regular ? bold : regular, isBold && bold == regular, isItalic);

        /// <summary>
        /// Reads the file chosen by ResolveTypeface.
        /// </summary>
        public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);

        /// <summary>
        /// Each folder is searched recursively; the result is null only when no folder holds the
        /// file.
        /// </summary>
        private static string? Find(string fileName) => FontFolders
            .Where(folder => folder.Length > 0 && Directory.Exists(folder))
            .SelectMany(folder => Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories))
            .FirstOrDefault();
    }
}
