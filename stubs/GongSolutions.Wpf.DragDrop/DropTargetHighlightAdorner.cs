// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Adorner that draws a highlight rectangle over the adorned element.
  /// </summary>
  public class DropTargetHighlightAdorner : Adorner
  {
    #region Fields

    private static readonly Brush m_fill = CreateFill();
    private static readonly Pen m_pen = CreatePen();

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DropTargetHighlightAdorner"/> class.
    /// </summary>
    /// <param name="adornedElement">The element to highlight.</param>
    public DropTargetHighlightAdorner(UIElement adornedElement)
      : base(adornedElement)
    {
      this.IsHitTestVisible = false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Draws the highlight over the adorned element's bounds.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
      Rect bounds = new Rect(this.AdornedElement.RenderSize);
      drawingContext.DrawRectangle(m_fill, m_pen, bounds);
    }

    private static Brush CreateFill()
    {
      SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF));
      brush.Freeze();
      return brush;
    }

    private static Pen CreatePen()
    {
      Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(0xC0, 0x1E, 0x90, 0xFF)), 2.0);
      pen.Freeze();
      return pen;
    }

    #endregion
  }
}
