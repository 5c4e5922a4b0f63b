using System;
using System.Collections.Generic;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Environment
{
    /// <summary>
    /// Resolves Zallanex Device Services endpoint by environment.
    /// </summary>
    public sealed class StaticEnvironmentEndpointProvider : IEnvironmentEndpointProvider
    {
        private readonly IReadOnlyDictionary<FlexNetEnvironment, string> endpoints;

        /// <summary>
        /// Initializes a new instance of StaticEnvironmentEndpointProvider.
        /// </summary>
        /// <param name="endpoints">Dictionary mapping environments to endpoint URLs</param>
        public StaticEnvironmentEndpointProvider(IReadOnlyDictionary<FlexNetEnvironment, string> endpoints)
        {
            // A null argument leaves an empty map, so every lookup returns an empty string instead
            // of throwing.
            this.endpoints = new Dictionary<FlexNetEnvironment, string>();

            try
            {
                if (endpoints != null)
                {
                    // The given dictionary is stored by reference, not copied.
                    this.endpoints = endpoints;
                }
            }
            catch (Exception)
            {
                this.endpoints = new Dictionary<FlexNetEnvironment, string>();
            }
        }

        /// <summary>
        /// Gets the endpoint URL for a specific environment.
        /// </summary>
        /// <param name="environment">The target environment</param>
        /// <returns>Endpoint URL or empty string if not found</returns>
        public string GetEndpoint(FlexNetEnvironment environment)
        {
            string result = string.Empty;

            try
            {
                string endpoint;
                // A missing key and a blank URL both give an empty string, so callers must treat
                // empty as "no endpoint".
                if (endpoints.TryGetValue(environment, out endpoint) && !string.IsNullOrWhiteSpace(endpoint))
                {
                    result = endpoint;
                }
            }
            catch (Exception)
            {
                result = string.Empty;
            }

            return result;
        }
    }
}
