using System;

namespace ZalnoVex.AnalysisApplication.ApplicationModulesInterface
{
    /// <summary>
    /// The viewer as the start of the application sees it.
    /// </summary>
    public interface IViewingViewModel
    {
        /// <summary>
        /// Hands a loaded image set to the viewer, which shows it in a free viewport.
        /// </summary>
        void AddImageSet(Guid imageSetId, bool addToFirstViewportOnly);
    }
}
