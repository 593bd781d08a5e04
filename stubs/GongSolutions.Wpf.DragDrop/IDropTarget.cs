// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Implemented by objects that handle drag-over and drop on a drop target.
  /// </summary>
  public interface IDropTarget
  {
    #region Methods

    /// <summary>
    /// Called while a drag moves over the target; sets <see cref="IDropInfo.Effects"/>
    /// and optionally <see cref="IDropInfo.DropTargetAdorner"/>.
    /// </summary>
    /// <param name="dropInfo">Information about the drag.</param>
    void DragOver(IDropInfo dropInfo);

    /// <summary>
    /// Called when the data is dropped on the target.
    /// </summary>
    /// <param name="dropInfo">Information about the drop.</param>
    void Drop(IDropInfo dropInfo);

    #endregion
  }
}
