using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZalnoVex.AnalysisApplication.MVVM;

namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// Base of a view model that holds others which take snapshots; it collects the snapshots
    /// that are asked for the report.
    /// </summary>
    public class SnapshotContainer : ObservableObject
    {
        #region Fields
        private readonly List<SnapshotViewModel> m_SnapshotViewModels = new List<SnapshotViewModel>();
        #endregion Fields

        #region Properties
        /// <summary>
        /// The snapshots added to the report.
        /// </summary>
        public ObservableCollection<Snapshot> ReportSnapshots { get; } = new ObservableCollection<Snapshot>();
        #endregion Properties

        #region Methods
        /// <summary>
        /// Listens to the snapshots of <paramref name="viewModel"/>.
        /// </summary>
        public void SetViewModelSnapshotEvents(SnapshotViewModel viewModel)
        {
            viewModel.SnapshotTakenEvent += this.SnapshotTakenEventHandler;
            this.m_SnapshotViewModels.Add(viewModel);
        }

        /// <summary>
        /// Stops listening to the snapshots of every view model.
        /// </summary>
        public virtual void ClearAllEventHandlers()
        {
            foreach (SnapshotViewModel viewModel in this.m_SnapshotViewModels)
            {
                viewModel.SnapshotTakenEvent -= this.SnapshotTakenEventHandler;
            }

            this.m_SnapshotViewModels.Clear();
        }

        /// <summary>
        /// A snapshot asked for the report is added to it.
        /// </summary>
        private void SnapshotTakenEventHandler(object sender, SnapshotTakenEventArgs eventArgs)
        {
            if (((SnapshotViewModel)sender).SnapshotMode == SnapshotMode.AddSnapshotToReport)
                this.ReportSnapshots.Add(eventArgs.Snapshot);
        }
        #endregion Methods
    }
}
