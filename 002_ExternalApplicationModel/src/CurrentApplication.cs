/*
 * Holds only a nested enum that lists two use cases; the class has no other members.
 */
using System.IO.Pipes;

namespace ExternalApplicationModel
{
    public class CurrentApplication
    {
        public enum ApplicationUseCase
        {
            SecureFirmwareUpdate,
            LicenseManagement
        }
    }
}
