using SoMove.FirmwareUpdateApplication.Properties;

namespace SoMove.FirmwareUpdateApplication.Model
{
    /// <summary>
    /// Holds the safety warning kind and its text from the application resources.
    /// </summary>
    public class FirmwareSafetyMessageModel
    {
        public FirmwareSafetyMessageModel(SafetyWarningType warningType)
        {
            WarningType = warningType;
            switch (warningType)
            {
                case SafetyWarningType.SafetyWarningMessageOne: SafetyMessage = Resources.SafetyWarning_Transfer_Message; break;
                case SafetyWarningType.SafetyWarningMessageTwo: SafetyMessage = Resources.SafetyWarning_Apply_Message; break;
                case SafetyWarningType.SafetyWarningMessageThree: SafetyMessage = Resources.SafetyWarningFinalizeMessage; break;
            }
        }

        public SafetyWarningType WarningType { get; }

        public string SafetyMessage { get; }
    }
}
