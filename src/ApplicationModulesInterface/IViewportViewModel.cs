using System;
using System.ComponentModel;

namespace ZalnoVex.AnalysisApplication.ApplicationModulesInterface
{
    /// <summary>
    /// A viewport as the viewer sees it.
    /// </summary>
    public interface IViewportViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The image set the viewport shows; empty for an empty viewport.
        /// </summary>
        Guid ImageSetId { get; }

        /// <summary>
        /// Data of the viewer's that every viewport carries.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Releases the viewport's image set and empties the viewport.
        /// </summary>
        /// <param name="forceRemove">Whether the image set also leaves the image-set store.</param>
        void Clear(bool forceRemove = false);

        /// <summary>
        /// Stops the play loop.
        /// </summary>
        void StopAnimation();
    }
}
