using System;
using System.Windows;


namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Class to provide information about present view tranformations in the form of pan and zoom factors.
    /// </summary>
    public class TransformationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TransformationChangedEventArgs()
        {
            // Defaults describe an untransformed view: no pan and a zoom factor of 1.
            this.PanFactor = new Point();
            this.ZoomFactor = 1;
        }

        /// <summary>
        /// Gets or sets the amount of pan applied to the view. 
        /// Pan values are specified as a vector in X, Y coordinate axes.
        /// </summary>
        public Point PanFactor { get; set; }

        /// <summary>
        /// Gets or sets the zoom factor applied to the view.
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="thatObj"> the specified object to compare to the current object as 'Object'.</param>
        /// <returns>True if the specified object is equal to the current object or False.</returns>
        public override bool Equals(object thatObj)
        {
            // Requires an exact type match, so a derived instance never equals this one even with
            // the same values, keeping Equals symmetric.
            if (null == thatObj || this.GetType() != thatObj.GetType())
            {
                return false;
            }
            TransformationChangedEventArgs thatTransformationEvtArgs = (TransformationChangedEventArgs)thatObj;
            if (!this.PanFactor.Equals(thatTransformationEvtArgs.PanFactor))
            {
                return false;
            }
            // double.Equals treats two NaN zoom factors as equal, unlike ==.
            if (!this.ZoomFactor.Equals(thatTransformationEvtArgs.ZoomFactor))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hash code combining the pan and zoom factors.
        /// </summary>
        /// <returns>HashCode generated</returns>
        public override int GetHashCode()
        {
            // Uses the same two values Equals compares, so equal instances hash alike. Both are
            // settable, so an instance must not change while it is a hash key.
            return this.PanFactor.GetHashCode() ^ this.ZoomFactor.GetHashCode();
        }
    }
}
