namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// The layer drawings are made on.
    /// </summary>
    public interface ICanvasDrawingLayerBase
    {
        /// <summary>
        /// Tells the drawings that the image moved or changed size (zoom, pan, resize).
        /// </summary>
        void CallResizeHandlers();
    }
}
