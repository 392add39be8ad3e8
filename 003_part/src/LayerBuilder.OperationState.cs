internal abstract partial class LayerBuilder : ComparisonFormBase
{
    /// <summary>State of one layer-building operation.</summary>
    internal class OperationState
    {
        internal int ValueOne;
        internal int ValueTwo;
        internal int ValueThree;
        /// <summary>
        /// Set by CreateOutput from the setup pane's selected index, but only when the operation is
        /// not dirty, cancelled or locked; otherwise it stays 0.
        /// </summary>
        internal int Extent;
        /// <summary>
        /// Holds the subclass's own state object, which ProcessPipeline passes on to
        /// ProcessRemainingLayers.
        /// </summary>
        internal object Payload;
        internal bool IsTransparent;
        internal bool IsCancelled;
        internal bool IsDirty;
        internal bool IsLocked;
        internal bool IsVisible;
    }
}
