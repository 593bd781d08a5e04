// Stand-in for the gong-wpf-dragdrop package, which the registry does not serve,
// written from its callers in this program.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
  /// <summary>
  /// Attached properties that make an items control a drag source and an element a drop target.
  /// </summary>
  public static class DragDrop
  {
    #region Fields

    /// <summary>The data format under which a dragged item travels.</summary>
    private const string c_dataFormat = "GongSolutions.Wpf.DragDrop.Item";

    /// <summary>The drag under way from a drag source of this library, or null.</summary>
    private static DragInfo m_dragUnderWay;

    /// <summary>The items control the left button was pressed on, or null.</summary>
    private static ItemsControl m_dragStartSource;

    /// <summary>The item under the mouse when the left button was pressed.</summary>
    private static object m_dragStartItem;

    /// <summary>Where the left button was pressed, relative to <see cref="m_dragStartSource"/>.</summary>
    private static Point m_dragStartPoint;

    #endregion

    #region Attached properties

    /// <summary>
    /// Identifies the IsDragSource attached property.
    /// </summary>
    public static readonly DependencyProperty IsDragSourceProperty =
      DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
        new PropertyMetadata(false, OnIsDragSourceChanged));

    /// <summary>
    /// Identifies the IsDropTarget attached property.
    /// </summary>
    public static readonly DependencyProperty IsDropTargetProperty =
      DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
        new PropertyMetadata(false, OnIsDropTargetChanged));

    /// <summary>
    /// Identifies the DropHandler attached property.
    /// </summary>
    public static readonly DependencyProperty DropHandlerProperty =
      DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop),
        new PropertyMetadata(null));

    /// <summary>
    /// Holds the adorner currently shown over a drop target.
    /// </summary>
    private static readonly DependencyProperty AdornerProperty =
      DependencyProperty.RegisterAttached("Adorner", typeof(Adorner), typeof(DragDrop),
        new PropertyMetadata(null));

    #endregion

    #region Accessors

    /// <summary>Gets whether the items control is a drag source.</summary>
    public static bool GetIsDragSource(UIElement element)
    {
      return (bool)element.GetValue(IsDragSourceProperty);
    }

    /// <summary>Sets whether the items control is a drag source.</summary>
    public static void SetIsDragSource(UIElement element, bool value)
    {
      element.SetValue(IsDragSourceProperty, value);
    }

    /// <summary>Gets whether the element is a drop target.</summary>
    public static bool GetIsDropTarget(UIElement element)
    {
      return (bool)element.GetValue(IsDropTargetProperty);
    }

    /// <summary>Sets whether the element is a drop target.</summary>
    public static void SetIsDropTarget(UIElement element, bool value)
    {
      element.SetValue(IsDropTargetProperty, value);
    }

    /// <summary>Gets the handler of drags over, and drops on, the element.</summary>
    public static IDropTarget GetDropHandler(UIElement element)
    {
      return (IDropTarget)element.GetValue(DropHandlerProperty);
    }

    /// <summary>Sets the handler of drags over, and drops on, the element.</summary>
    public static void SetDropHandler(UIElement element, IDropTarget value)
    {
      element.SetValue(DropHandlerProperty, value);
    }

    #endregion

    #region Drag source

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ItemsControl itemsControl = d as ItemsControl;
      if (itemsControl == null)
        return;

      itemsControl.PreviewMouseLeftButtonDown -= OnDragSourceMouseLeftButtonDown;
      itemsControl.PreviewMouseMove -= OnDragSourceMouseMove;
      if ((bool)e.NewValue)
      {
        itemsControl.PreviewMouseLeftButtonDown += OnDragSourceMouseLeftButtonDown;
        itemsControl.PreviewMouseMove += OnDragSourceMouseMove;
      }
    }

    private static void OnDragSourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      ItemsControl itemsControl = (ItemsControl)sender;
      m_dragStartSource = null;
      m_dragStartItem = null;

      DependencyObject element = e.OriginalSource as DependencyObject;
      DependencyObject container = element == null ? null : itemsControl.ContainerFromElement(element);
      if (container == null)
        return;

      object item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
      if (item == null || item == DependencyProperty.UnsetValue)
        return;

      m_dragStartSource = itemsControl;
      m_dragStartItem = item;
      m_dragStartPoint = e.GetPosition(itemsControl);
    }

    private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
    {
      ItemsControl itemsControl = (ItemsControl)sender;
      if (m_dragStartSource != itemsControl || m_dragUnderWay != null)
        return;

      if (e.LeftButton != MouseButtonState.Pressed)
      {
        m_dragStartSource = null;
        m_dragStartItem = null;
        return;
      }

      Vector delta = e.GetPosition(itemsControl) - m_dragStartPoint;
      if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
          Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
        return;

      object item = m_dragStartItem;
      m_dragStartSource = null;
      m_dragStartItem = null;
      m_dragUnderWay = new DragInfo(itemsControl, item);
      try
      {
        System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(c_dataFormat, item),
          DragDropEffects.Move | DragDropEffects.Copy);
      }
      finally
      {
        m_dragUnderWay = null;
      }
    }

    #endregion

    #region Drop target

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      UIElement element = d as UIElement;
      if (element == null)
        return;

      element.DragEnter -= OnDropTargetDragOver;
      element.DragOver -= OnDropTargetDragOver;
      element.DragLeave -= OnDropTargetDragLeave;
      element.Drop -= OnDropTargetDrop;
      if ((bool)e.NewValue)
      {
        element.AllowDrop = true;
        element.DragEnter += OnDropTargetDragOver;
        element.DragOver += OnDropTargetDragOver;
        element.DragLeave += OnDropTargetDragLeave;
        element.Drop += OnDropTargetDrop;
      }
      else
      {
        RemoveAdorner(element);
      }
    }

    private static void OnDropTargetDragOver(object sender, DragEventArgs e)
    {
      UIElement target = (UIElement)sender;
      DropInfo dropInfo = CreateDropInfo(target, e);
      IDropTarget handler = FindHandler(target);
      if (handler != null)
        handler.DragOver(dropInfo);

      UpdateAdorner(target, dropInfo);
      e.Effects = dropInfo.Effects;
      e.Handled = true;
    }

    private static void OnDropTargetDragLeave(object sender, DragEventArgs e)
    {
      RemoveAdorner((UIElement)sender);
    }

    private static void OnDropTargetDrop(object sender, DragEventArgs e)
    {
      UIElement target = (UIElement)sender;
      RemoveAdorner(target);

      DropInfo dropInfo = CreateDropInfo(target, e);
      IDropTarget handler = FindHandler(target);
      if (handler != null)
      {
        handler.DragOver(dropInfo);
        if (dropInfo.Effects != DragDropEffects.None)
          handler.Drop(dropInfo);
      }

      e.Effects = dropInfo.Effects;
      e.Handled = true;
    }

    private static DropInfo CreateDropInfo(UIElement target, DragEventArgs e)
    {
      object data = e.Data.GetDataPresent(c_dataFormat) ? e.Data.GetData(c_dataFormat) : null;
      return new DropInfo(data, target, m_dragUnderWay);
    }

    private static IDropTarget FindHandler(UIElement target)
    {
      IDropTarget handler = GetDropHandler(target);
      if (handler != null)
        return handler;

      FrameworkElement element = target as FrameworkElement;
      return element == null ? null : element.DataContext as IDropTarget;
    }

    #endregion

    #region Adorner

    private static void UpdateAdorner(UIElement target, IDropInfo dropInfo)
    {
      Type type = dropInfo.DropTargetAdorner;
      if (type == null || dropInfo.Effects == DragDropEffects.None)
      {
        RemoveAdorner(target);
        return;
      }

      Adorner current = (Adorner)target.GetValue(AdornerProperty);
      if (current != null && current.GetType() == type)
        return;

      RemoveAdorner(target);
      AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
      if (layer == null)
        return;

      Adorner adorner = (Adorner)Activator.CreateInstance(type, target);
      layer.Add(adorner);
      target.SetValue(AdornerProperty, adorner);
    }

    private static void RemoveAdorner(UIElement target)
    {
      Adorner adorner = (Adorner)target.GetValue(AdornerProperty);
      if (adorner == null)
        return;

      AdornerLayer layer = VisualTreeHelper.GetParent(adorner) as AdornerLayer;
      if (layer != null)
        layer.Remove(adorner);
      target.ClearValue(AdornerProperty);
    }

    #endregion
  }
}
