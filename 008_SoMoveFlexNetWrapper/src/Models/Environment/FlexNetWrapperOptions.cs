using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Contracts.Packaging;
using SoMoveFlexNetWrapper.Properties;

namespace SoMoveFlexNetWrapper.Models.Environment;

/// <summary>
/// Strongly typed options used to configure the FlexNet wrapper service.
/// </summary>
public sealed class FlexNetWrapperOptions
{
    /// <summary>
    /// Every provider here starts null, so consumers of these options must handle a missing one.
    /// </summary>
    public IIdentityDataProvider? IdentityDataProvider { get; set; }

    /// <summary>
    /// Optional provider used by capability requests to resolve endpoints from the runtime environment.
    /// </summary>
    public IEnvironmentEndpointProvider? EndpointProvider { get; set; }

    public IEnvironmentResolver? EnvironmentResolver { get; set; }

    public IPrivateKeyProvider? PrivateKeyProvider { get; set; }

    public string TrustedStoragePath { get; set; } = string.Empty;

    /// <summary>
    /// Read from resources when the options object is created; TrustedStoragePath defaults to
    /// empty.
    /// </summary>
    public string HostType { get; set; } = Resources.FlexNetHostType;

    public IPackageValidator? PackageValidator { get; set; }
}
