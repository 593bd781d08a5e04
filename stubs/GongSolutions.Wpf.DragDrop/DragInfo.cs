// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Information about a drag started from a drag source.
  /// </summary>
  public class DragInfo
  {
    #region Fields

    private readonly UIElement m_visualSource;
    private readonly object m_data;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DragInfo"/> class.
    /// </summary>
    /// <param name="visualSource">The element the drag started from.</param>
    /// <param name="data">The dragged data.</param>
    public DragInfo(UIElement visualSource, object data)
    {
      this.m_visualSource = visualSource;
      this.m_data = data;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the element (the items control) the drag started from.
    /// </summary>
    public UIElement VisualSource
    {
      get { return this.m_visualSource; }
    }

    /// <summary>
    /// Gets the dragged data.
    /// </summary>
    public object Data
    {
      get { return this.m_data; }
    }

    #endregion
  }
}
