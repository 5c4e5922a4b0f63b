using System.Collections.Generic;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Environment
{
    public static class EnvironmentDefaults
    {
        /// <summary>
        /// When this table is given to StaticEnvironmentEndpointProvider, an environment missing
        /// here resolves to an empty string.
        /// </summary>
        public static IReadOnlyDictionary<FlexNetEnvironment, string> ZallanexDeviceServicesEndpoints { get; } =
            new Dictionary<FlexNetEnvironment, string>
            {
                { FlexNetEnvironment.Uat, "https://tenant-sandbox-uat.licensing.example:443/deviceservices" },
                { FlexNetEnvironment.PreProd, "https://tenant-sandbox.licensing.example:443/deviceservices" },
                { FlexNetEnvironment.Prod, "https://tenant.licensing.example:443/deviceservices" }
            };
    }
}
