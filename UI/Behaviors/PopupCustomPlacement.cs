namespace UI.Behaviors;

/// <summary>
/// Where PopupCustomPlacementBehavior puts a popup against its target.
/// </summary>
public enum PopupCustomPlacement {
    /// <summary>
    /// Under the target, right edges aligned.
    /// </summary>
    BottomRight
}
