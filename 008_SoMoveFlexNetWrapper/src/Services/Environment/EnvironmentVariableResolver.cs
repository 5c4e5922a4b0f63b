using System;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Environment
{
    /// <summary>
    /// Resolves FlexNet environment from dedicated identity variable.
    /// Primary source: Identity environment variable.
    /// </summary>
    public class EnvironmentVariableResolver : IEnvironmentResolver
    {
        private const string IdentityVariableName = "Identity";

        /// <summary>
        /// Resolves the effective environment from identity variable.
        /// </summary>
        /// <returns>Environment where Identity is UAT/PREPROD, otherwise Production</returns>
        public FlexNetEnvironment ResolveEnvironment()
        {
            // Production is the result for an unset, blank or unrecognised value, and also when
            // reading the variable throws.
            FlexNetEnvironment resolvedEnvironment = FlexNetEnvironment.Prod;

            try
            {
                resolvedEnvironment = ParseIdentityEnvironment(GetIdentityVariableValue());
            }
            catch (Exception)
            {
                resolvedEnvironment = FlexNetEnvironment.Prod;
            }

            return resolvedEnvironment;
        }

        /// <summary>
        /// Gets detailed information about environment resolution for diagnostics.
        /// </summary>
        /// <returns>Formatted string with resolution details</returns>
        public string GetResolutionDetails()
        {
            string details = string.Empty;

            try
            {
                string? identityValue = GetIdentityVariableValue();
                // ResolveEnvironment reads the variable again, so the displayed value and the
                // resolved environment come from separate reads.
                FlexNetEnvironment resolvedEnv = ResolveEnvironment();

                string displayValue = string.IsNullOrWhiteSpace(identityValue) ? "(not set)" : identityValue;

                details = $"Environment Resolution Details:\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"{IdentityVariableName} (effective): {displayValue}\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"Resolved Environment: {resolvedEnv} ({GetEnvironmentDescription(resolvedEnv)})\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"Note: This is AUTOMATIC resolution. Request.Environment is overridden by this setting.\r\n" +
                         $"Developers: Set Identity=UAT or Identity=PREPROD to target non-production servers\r\n" +
                         $"End-users: Leave variables unset to use Production (default)";
            }
            catch (Exception)
            {
                details = $"Environment Resolution Details:\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"{IdentityVariableName} (effective): (not available)\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"Resolved Environment: {FlexNetEnvironment.Prod} ({GetEnvironmentDescription(FlexNetEnvironment.Prod)})\r\n" +
                         $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━\r\n" +
                         $"Note: Environment resolution diagnostics failed. Production fallback is used.";
            }

            return details;
        }

        /// <summary>
        /// Gets Identity variable value with fallback chain: Process → User → Machine.
        /// </summary>
        /// <returns>Variable value or null if all sources are empty</returns>
        private static string? GetIdentityVariableValue()
        {
            string? result = null;

            // Levels are tried process, then user, then machine. A blank or whitespace value at
            // any level counts as unset: process "  " with user "UAT" gives UAT.
            string? processValue = System.Environment.GetEnvironmentVariable(IdentityVariableName);
            if (!string.IsNullOrWhiteSpace(processValue))
            {
                result = processValue;
            }
            else
            {
                // User and machine values are read from the registry and may throw.
                // ResolveEnvironment catches this and falls back to Production.
                string? userValue = System.Environment.GetEnvironmentVariable(IdentityVariableName, EnvironmentVariableTarget.User);
                if (!string.IsNullOrWhiteSpace(userValue))
                {
                    result = userValue;
                }
                else
                {
                    string? machineValue = System.Environment.GetEnvironmentVariable(IdentityVariableName, EnvironmentVariableTarget.Machine);
                    if (!string.IsNullOrWhiteSpace(machineValue))
                    {
                        result = machineValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses identity value and maps to FlexNet environment.
        /// </summary>
        /// <param name="value">Raw identity value</param>
        /// <returns>UAT for UAT, PreProd for PREPROD, otherwise Production</returns>
        private static FlexNetEnvironment ParseIdentityEnvironment(string? value)
        {
            FlexNetEnvironment mappedEnvironment = FlexNetEnvironment.Prod;

            if (!string.IsNullOrWhiteSpace(value))
            {
                // Trimmed and compared ignoring case: " uat " maps to Uat, while "PRE-PROD" or
                // "Production" map to Prod.
                var normalizedValue = value.Trim();

                if (normalizedValue.Equals("UAT", StringComparison.OrdinalIgnoreCase))
                {
                    mappedEnvironment = FlexNetEnvironment.Uat;
                }
                else if (normalizedValue.Equals("PREPROD", StringComparison.OrdinalIgnoreCase))
                {
                    mappedEnvironment = FlexNetEnvironment.PreProd;
                }
                else
                {
                    mappedEnvironment = FlexNetEnvironment.Prod;
                }
            }

            return mappedEnvironment;
        }

        /// <summary>
        /// Gets human-readable description of environment.
        /// </summary>
        /// <param name="environment">The environment to describe</param>
        /// <returns>Human-readable environment description</returns>
        private static string GetEnvironmentDescription(FlexNetEnvironment environment)
        {
            // "Unknown Environment" appears only for a value outside the three known ones.
            var description = "Unknown Environment";

            if (environment == FlexNetEnvironment.Uat)
            {
                description = "UAT Environment (Testing with UAT server)";
            }
            else if (environment == FlexNetEnvironment.PreProd)
            {
                description = "PreProd Environment (Testing with PreProd server)";
            }
            else if (environment == FlexNetEnvironment.Prod)
            {
                description = "Production Environment (Default - end user environment)";
            }

            return description;
        }
    }
}
