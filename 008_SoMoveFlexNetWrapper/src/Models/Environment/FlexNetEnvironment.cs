namespace SoMoveFlexNetWrapper.Models.Environment;

/// <summary>
/// Supported FlexNet environments.
/// </summary>
public enum FlexNetEnvironment
{
    /// <summary>
    /// User Acceptance Testing environment.
    /// </summary>
    Uat = 0,

    /// <summary>
    /// Pre-production environment.
    /// </summary>
    PreProd = 1,

    /// <summary>
    /// Production environment.
    /// </summary>
    Prod = 2
}
