/*
 * Carries the image set id and the snapshot of a retrieved live snapshot, both fixed at
 * construction.
 */
namespace ZalnoVex.AnalysisApplication.Viewing
{
    using System;
    using UISnapshotTools;

    public class LiveSnapshotRetrievedEventArgs
    {
        public LiveSnapshotRetrievedEventArgs(Guid imageSetId, Snapshot snapshot)
        {
            this.ImageSetId = imageSetId;
            this.Snapshot = snapshot;
        }

        public Guid ImageSetId
        {
            get;
            private set;
        }

        public Snapshot Snapshot
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts as false; it is the only member a handler can set.
        /// </summary>
        public bool Cancel
        {
            get;
            set;
        }
    }
}
