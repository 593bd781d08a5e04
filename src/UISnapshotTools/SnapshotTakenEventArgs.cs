using System;

namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// Carries a snapshot that was just taken.
    /// </summary>
    public class SnapshotTakenEventArgs : EventArgs
    {
        #region Constructors
        public SnapshotTakenEventArgs(Snapshot snapshot)
        {
            this.Snapshot = snapshot;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The snapshot.
        /// </summary>
        public Snapshot Snapshot { get; private set; }
        #endregion Properties
    }
}
