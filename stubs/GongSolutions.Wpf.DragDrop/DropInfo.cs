// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Default implementation of <see cref="IDropInfo"/>.
  /// </summary>
  public class DropInfo : IDropInfo
  {
    #region Fields

    private readonly object m_data;
    private readonly UIElement m_visualTarget;
    private readonly DragInfo m_dragInfo;
    private Type m_dropTargetAdorner;
    private DragDropEffects m_effects;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DropInfo"/> class.
    /// </summary>
    /// <param name="data">The dragged data, or null.</param>
    /// <param name="visualTarget">The element the drop target is set on.</param>
    /// <param name="dragInfo">The drag under way, or null when the drag came from elsewhere.</param>
    public DropInfo(object data, UIElement visualTarget, DragInfo dragInfo)
    {
      this.m_data = data;
      this.m_visualTarget = visualTarget;
      this.m_dragInfo = dragInfo ?? new DragInfo(null, null);
      this.m_effects = DragDropEffects.None;
    }

    #endregion

    #region Properties

    /// <inheritdoc/>
    public object Data
    {
      get { return this.m_data; }
    }

    /// <inheritdoc/>
    public UIElement VisualTarget
    {
      get { return this.m_visualTarget; }
    }

    /// <summary>
    /// Gets the drag under way; its members are null when the drag came from elsewhere.
    /// </summary>
    public DragInfo DragInfo
    {
      get { return this.m_dragInfo; }
    }

    /// <inheritdoc/>
    public Type DropTargetAdorner
    {
      get { return this.m_dropTargetAdorner; }
      set { this.m_dropTargetAdorner = value; }
    }

    /// <inheritdoc/>
    public DragDropEffects Effects
    {
      get { return this.m_effects; }
      set { this.m_effects = value; }
    }

    #endregion
  }
}
