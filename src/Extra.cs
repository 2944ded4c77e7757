namespace Tweener;

public enum BoundaryStatus
{
    /// <summary>
    /// -1 marks no status chosen, so the default for that polyline applies.
    /// </summary>
    Unset = -1, // Use default for polyline normal
    DiriCold = 1, // BC = 0
    /// <summary>
    /// Boundary carries both values, 0 and 1, along its length.
    /// </summary>
    DiriHotAndCold = 2,
    DiriHot = 3, // BC = 1
    /// <summary>
    /// A free boundary with no fixed value.
    /// </summary>
    Neumann = 4,
    Interior = 5,
}


public enum Mode //DisplayMode -> has conflict
{
    Rendered, // Original mode shows only rendered
    Wireframe, // Original mode shows rendered and wireframe
    Shaded, // Added mode shows shaded and wireframe
}

public enum FishEyeMode
{
    Additive, // alpha set to min alpha + gradient function
    Subtractive // independent of gradient function
}
