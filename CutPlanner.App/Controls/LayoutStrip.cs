/*
 * Draws a cut layout across the whole control by passing the layout, the unit and a rectangle
 * covering the control's bounds to the shared renderer, together with a private canvas adapter.
 * The adapter turns the renderer's fill, stroke and text calls into DrawingContext calls and looks
 * up theme brushes by key on every call. Layout and unit changes trigger a redraw, and a theme
 * variant change also redraws so the brushes are fetched again.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CutPlanner.Domain;
using CutPlanner.IO.Rendering;

namespace CutPlanner.App.Controls;

/// <summary>
/// Control leggero che disegna un layout di taglio su una striscia,
/// delegando il disegno al renderer condiviso senza creare controlli figli.
/// </summary>
public sealed class LayoutStrip : Control
{
    public static readonly StyledProperty<CutLayout?> LayoutProperty =
        AvaloniaProperty.Register<LayoutStrip, CutLayout?>(nameof(Layout));

    public static readonly StyledProperty<LengthUnit> UnitProperty =
        AvaloniaProperty.Register<LayoutStrip, LengthUnit>(nameof(Unit));

    public LayoutStrip()
    {
        // I pennelli vengono letti dal tema a ogni render: ridisegniamo
        // quando cambia la variante di tema.
        ActualThemeVariantChanged += (_, _) => InvalidateVisual();
    }

    static LayoutStrip()
    {
        AffectsRender<LayoutStrip>(LayoutProperty, UnitProperty);
        AffectsMeasure<LayoutStrip>(LayoutProperty);
    }

    public CutLayout? Layout
    {
        get => GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    public LengthUnit Unit
    {
        get => GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    /// <summary>
    /// Asks for zero width and a fixed height of 52 whatever space is available, so the drawn width
    /// is whatever width Bounds receives at arrange time.
    /// </summary>
    protected override Avalonia.Size MeasureOverride(Avalonia.Size availableSize)
        => new(0, 52);

    public override void Render(DrawingContext context)
    {
        // Without a layout nothing is drawn, but the control still keeps its measured height.
        if (Layout is null) return;
        // The rectangle starts at 0,0 because Render draws in the control's own coordinates.
        var rect = new LayoutRect(0, 0, Bounds.Width, Bounds.Height);
        // A new adapter is built on every render because it holds this call's DrawingContext.
        LayoutRenderer.Render(Layout, Unit, rect, new AvaloniaLayoutCanvas(this, context));
    }

    private sealed class AvaloniaLayoutCanvas : ILayoutCanvas
    {
        private readonly LayoutStrip _owner;
        private readonly DrawingContext _context;

        public AvaloniaLayoutCanvas(LayoutStrip owner, DrawingContext context)
        {
            _owner = owner;
            _context = context;
        }

        // I pennelli del layout leggono le risorse di tema; una risorsa assente
        // ricade su un grigio neutro, per evitare pennelli nulli.
        private IBrush ThemeBrush(string key)
            => _owner.FindResource(_owner.ActualThemeVariant, key) as IBrush ?? Brushes.Gray;

        public void Fill(LayoutPaint paint, LayoutRect rect)
            => _context.FillRectangle(Brush(paint), ToRect(rect));

        public void Stroke(LayoutPaint paint, LayoutRect rect, double thickness)
        {
            // Only RemnantBorder uses the remnant border brush; every other paint, Part included,
            // uses the part border brush.
            var key = paint == LayoutPaint.RemnantBorder
                ? "UiRemnantBorderBrush"
                : "UiPartBorderBrush";
            // The null fill draws only the outline.
            _context.DrawRectangle(null, new Pen(ThemeBrush(key), thickness), ToRect(rect));
        }

        public void Text(string text, LayoutRect bounds, double fontSize, LayoutPaint paint)
        {
            // The text is drawn 3 units larger than the size the renderer asks for. The width and
            // height limits are kept at 1 or more, so empty bounds still give valid limits.
            var formatted = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface.Default,
                fontSize + 3,
                ThemeBrush("UiTextBrush"))
            {
                MaxTextWidth = Math.Max(bounds.Width, 1),
                MaxTextHeight = Math.Max(bounds.Height, 1)
            };
            // Centres the text vertically from the left edge: with a height of 20 and text 14
            // high, y is bounds.Y + 3.
            _context.DrawText(formatted, new Point(bounds.X, bounds.Y + (bounds.Height - formatted.Height) / 2));
        }

        private static Rect ToRect(LayoutRect rect)
            => new(rect.X, rect.Y, rect.Width, rect.Height);

        /// <summary>
        /// Any paint other than Part or Remnant falls back to the waste brush.
        /// </summary>
        private IBrush Brush(LayoutPaint paint) => paint switch
        {
            LayoutPaint.Part => ThemeBrush("UiPartBrush"),
            LayoutPaint.Remnant => ThemeBrush("UiRemnantBrush"),
            _ => ThemeBrush("UiWasteBrush")
        };
    }
}
