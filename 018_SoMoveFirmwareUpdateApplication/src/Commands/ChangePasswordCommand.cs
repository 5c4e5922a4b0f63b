using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// This class derived from ICommand provides glue between Change Password button and View Model
    /// </summary>
    public class ChangePasswordCommand : ICommand
    {
        /// <summary>
        /// When null, Execute does nothing. Exceptions thrown by the action are swallowed in
        /// Execute.
        /// </summary>
        private readonly Action<object> _changePasswordCommand;

        /// <summary>
        /// ChangePasswordCommand Constructor
        /// </summary>
        /// <param name="changePasswordCommand">changepassword command function</param>
        public ChangePasswordCommand(Action<object> changePasswordCommand)
        {
            _changePasswordCommand = changePasswordCommand;
        }

        /// <summary>
        /// Never raised; with CanExecute always true, bound controls stay enabled.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Method represents if Command can be executed.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        /// <returns>execution status </returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Method responsible for command execution.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        public void Execute(object parameter)
        {
            try
            {
                if (_changePasswordCommand != null)
                {
                    _changePasswordCommand(parameter);
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }
    }
}
