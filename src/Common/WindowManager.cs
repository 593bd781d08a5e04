using System.Linq;
using System.Windows;
using ZalnoVex.AnalysisApplication.MVVM;

namespace ZalnoVex.AnalysisApplication.Common
{
    /// <summary>
    /// Makes the popup windows and tells the main window from the others (clones).
    /// </summary>
    public static class WindowManager
    {
        #region Methods
        /// <summary>
        /// A window that shows <paramref name="viewModel"/> through the DataTemplate of its type;
        /// the caller shows it.
        /// </summary>
        /// <param name="viewModel">The content of the window.</param>
        /// <param name="isCloned">Whether the caller is shown in a window other than the main one;
        /// the active window then owns the popup.</param>
        /// <param name="owner">The owner of the window; null for the main window.</param>
        public static Window MakePopupWindow(PopupWindowViewModel viewModel, bool isCloned, Window owner)
        {
            Application application = Application.Current;
            if (owner == null && isCloned)
                owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);

            return new Window
            {
                Content = viewModel,
                Title = viewModel.Title.ToString(),
                SizeToContent = viewModel.SizeToContent ? SizeToContent.WidthAndHeight : SizeToContent.Manual,
                ResizeMode = viewModel.SizeToContent ? ResizeMode.NoResize : ResizeMode.CanResize,
                ShowInTaskbar = false,
                Owner = owner ?? application.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }

        /// <summary>
        /// True for an element shown in a window other than the application's main window.
        /// </summary>
        public static bool IsCloned(object element)
        {
            if (!(element is DependencyObject dependencyObject))
                return false;
            Window window = Window.GetWindow(dependencyObject);
            return window != null && window != Application.Current?.MainWindow;
        }

        /// <summary>
        /// True while a window other than the application's main window is the active one.
        /// </summary>
        public static bool IsCloneActive()
        {
            Application application = Application.Current;
            return application != null && application.Windows.OfType<Window>().Any(w => w.IsActive && w != application.MainWindow);
        }
        #endregion Methods
    }
}
