// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Information about a drag over, or a drop on, a drop target.
  /// </summary>
  public interface IDropInfo
  {
    #region Properties

    /// <summary>
    /// Gets the dragged data, or null when the drag carries no data of this library.
    /// </summary>
    object Data { get; }

    /// <summary>
    /// Gets the element the drop target is set on.
    /// </summary>
    UIElement VisualTarget { get; }

    /// <summary>
    /// Gets or sets the type of adorner to show over the target, or null for none.
    /// </summary>
    Type DropTargetAdorner { get; set; }

    /// <summary>
    /// Gets or sets the effects allowed for the drop.
    /// </summary>
    DragDropEffects Effects { get; set; }

    #endregion
  }
}
