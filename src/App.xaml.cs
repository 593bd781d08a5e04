using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ZalnoVex.AnalysisApplication.ApplicationInformation;
using ZalnoVex.AnalysisApplication.ApplicationModulesInterface;
using ZalnoVex.AnalysisApplication.ImageSet;
using ZalnoVex.AnalysisApplication.Localization;
using ZalnoVex.AnalysisApplication.Messaging;
using ZalnoVex.AnalysisApplication.Viewing;

namespace ZalnoVex.AnalysisApplication
{
    /// <summary>
    /// The start: loads the image sets named on the command line, hands them to the viewer and
    /// opens the main window.
    /// </summary>
    public partial class App : Application
    {
        #region Methods
        /// <summary>
        /// Each argument is a PGM file or a folder of them; one that cannot be read is reported and
        /// left out.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ApplicationInfo applicationInfo = ApplicationInfoUtils.GetApplicationInfo();
            ViewingViewModel viewer = new ViewingViewModel(applicationInfo.Company, applicationInfo.Version);
            IViewingViewModel viewing = viewer;
            List<Thumbnail> thumbnails = new List<Thumbnail>();
            foreach (string path in e.Args)
            {
                Guid imageSetId;
                try
                {
                    imageSetId = ImageSetManager.Instance.LoadImageSet(path);
                }
                catch (Exception exception) when (exception is IOException || exception is InvalidDataException ||
                                                 exception is UnauthorizedAccessException || exception is ArgumentException)
                {
                    MessageManager.AddMessage(new UserMessage(NlsId.Application_ImageSetNotLoaded, path, exception.Message));
                    continue;
                }

                viewing.AddImageSet(imageSetId, false);
                thumbnails.Add(new Thumbnail(imageSetId, Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)))));
            }

            MessageManager.ShowPendingMessages();

            this.MainWindow = new MainWindow(viewer, thumbnails);
            this.MainWindow.Show();
        }
        #endregion Methods
    }
}
