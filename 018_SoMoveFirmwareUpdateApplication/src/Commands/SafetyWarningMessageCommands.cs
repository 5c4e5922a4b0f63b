using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// Safety message Command class
    /// </summary>
    public class SafetyWarningMessageCommands : ICommand
    {
        #region Private Fields

        /// <summary>
        /// Delegate for Safety Warning Dialogue
        /// </summary>
        private readonly Action<object> _SafetyWarningDialoguebuttonCommand;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Based on event from command manager?
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion Public Events

        #region Constructors

        /// <summary>
        /// SafetyWarningMessageCommands class constructor
        /// </summary>
        /// <param name="SafetyWarningDialoguebuttonCommand"></param>
        public SafetyWarningMessageCommands(Action<object> SafetyWarningDialoguebuttonCommand)
        {
                _SafetyWarningDialoguebuttonCommand = SafetyWarningDialoguebuttonCommand;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Can Execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Always enabled; the dialogue buttons are never disabled by this command.
            return true;
        }

        /// <summary>
        /// Execute method for Safety Message command
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                    // A null delegate makes this a no-op, and any exception the delegate throws is
                    // swallowed without a message.
                    _SafetyWarningDialoguebuttonCommand?.Invoke(parameter);
            }
            catch(Exception)
            {
            }
        }

        #endregion Public Methods
    }
}
