/*
 * Draws one cut layout as a horizontal bar scaled to the area's width. The whole area is painted
 * as waste first, then each placed part is painted over it at its offset. Any usable remnant is
 * painted last, flush with the right edge. Captions are drawn only on rectangles wide enough to
 * hold them.
 */
using System.Globalization;
using CutPlanner.Domain;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Rendering;

public static class LayoutRenderer
{
    public const double MinimumCaptionWidth = 34d;

    public static void Render(CutLayout layout, LengthUnit unit, LayoutRect area, ILayoutCanvas canvas)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(canvas);

        var sourceMillimetres = (double)layout.Stock.Length.Millimetres;
        // A non-positive stock length would make the scale below divide by zero or go negative. An
        // area one unit wide or less leaves nothing to draw, so either case returns without
        // touching the canvas.
        if (sourceMillimetres <= 0d || area.Width <= 1d)
        {
            return;
        }

        // Canvas units per millimetre: a 6000 mm stock in a 600-wide area gives 0.1, so a part at
        // offset 1500 mm starts 150 units right of area.X.
        var scale = area.Width / sourceMillimetres;
        // Painting waste first means any stretch not later covered by a part or the remnant shows
        // as waste.
        canvas.Fill(LayoutPaint.Waste, area);
        foreach (var placed in layout.Parts)
        {
            var rect = new LayoutRect(area.X + ((double)placed.Offset.Millimetres * scale), area.Y,
                (double)placed.Part.Length.Millimetres * scale, area.Height);
            canvas.Fill(LayoutPaint.Part, rect);
            canvas.Stroke(LayoutPaint.PartBorder, rect, 1d);
            Caption(canvas, rect, Describe(placed, unit));
        }

        if (layout.UsableRemnant.IsPositive)
        {
            var width = (double)layout.UsableRemnant.Millimetres * scale;
            // The remnant is anchored to the area's right edge rather than placed by an offset.
            var rect = new LayoutRect(area.X + area.Width - width, area.Y, width, area.Height);
            canvas.Fill(LayoutPaint.Remnant, rect);
            canvas.Stroke(LayoutPaint.RemnantBorder, rect, 1d);
            Caption(canvas, rect, string.Format(CultureInfo.CurrentCulture, Strings.RenderRemnant,
                layout.UsableRemnant.ToString(unit)));
        }
    }

    private static string Describe(PlacedPart placed, LengthUnit unit)
    {
        var length = placed.Part.Length.ToString(unit);
        // A blank label leaves just the length; otherwise the label goes on a second line.
        return string.IsNullOrWhiteSpace(placed.Part.Label) ? length : $"{length}\n{placed.Part.Label}";
    }

    private static void Caption(ILayoutCanvas canvas, LayoutRect rect, string text)
    {
        if (rect.Width < MinimumCaptionWidth)
        {
            return;
        }

        // The text box is inset 4 units on the left and 2 on the top, right and bottom, and drawn
        // at size 8.
        canvas.Text(text, new LayoutRect(rect.X + 4d, rect.Y + 2d, rect.Width - 6d, rect.Height - 4d),
            8d, LayoutPaint.Text);
    }
}
