using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// This class derived from ICommand provides glue between Login button and View Model
    /// </summary>
    public class CALLoginCommand : ICommand
    {
        /// <summary>
        /// Optional. The null-conditional call skips a missing action, and exceptions from the
        /// login action are swallowed.
        /// </summary>
        private readonly Action<object> _loginAction;

        /// <summary>
        /// Never raised; the login button stays enabled because CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of CALLoginCommand Class.
        /// </summary>
        /// <param name="loginAction">Login Action Method</param>
        public CALLoginCommand(Action<object> loginAction)
        {
            _loginAction = loginAction;
        }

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
                _loginAction?.Invoke(parameter);
            }
            catch (Exception)
            {
                // do not do anything
            }
        }
    }
}
