namespace SoMoveFlexNetWrapper.Models.Common;

/// <summary>
/// Represents a progress update emitted by wrapper workflows.
/// </summary>
public sealed class WrapperProgressUpdate
{
    /// <summary>
    /// Immutable once created; both values are stored exactly as given.
    /// </summary>
    public WrapperProgressUpdate(int percent, string message)
    {
        Percent = percent;
        Message = message;
    }

    public int Percent { get; }

    public string Message { get; }
}
