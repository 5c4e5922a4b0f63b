using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// This class derived from ICommand provides glue between Close button and View Model
    /// </summary>
    public class CloseCommand : ICommand
    {
        /// <summary>
        /// When null, Execute is a no-op. Any exception from the close action ends in Execute's
        /// catch and is not reported.
        /// </summary>
        private readonly Action<object> _closeCommand;

        /// <summary>
        /// CloseCommand Constructor
        /// </summary>
        /// <param name="closeCommand">close command function</param>
        public CloseCommand(Action<object> closeCommand)
        {
            _closeCommand = closeCommand;
        }

        /// <summary>
        /// Nothing raises this; CanExecute never changes from true, so no requery is needed.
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
                if (_closeCommand != null)
                {
                    _closeCommand(parameter);
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }
    }
}
