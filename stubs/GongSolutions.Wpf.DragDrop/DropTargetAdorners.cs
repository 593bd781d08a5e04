// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// The adorner types a drop handler can choose for <see cref="IDropInfo.DropTargetAdorner"/>.
  /// </summary>
  public static class DropTargetAdorners
  {
    #region Properties

    /// <summary>
    /// Gets the adorner that highlights the whole target.
    /// </summary>
    public static Type Highlight
    {
      get { return typeof(DropTargetHighlightAdorner); }
    }

    #endregion
  }
}
