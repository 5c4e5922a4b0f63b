namespace SoMove.FirmwareUpdateApplication.Model
{
    /// <summary>
    /// The safety warnings shown before a firmware action: one before Transfer, two before
    /// Transfer and apply, three before the backup offered after an apply.
    /// </summary>
    public enum SafetyWarningType
    {
        SafetyWarningMessageOne,
        SafetyWarningMessageTwo,
        SafetyWarningMessageThree
    }
}
