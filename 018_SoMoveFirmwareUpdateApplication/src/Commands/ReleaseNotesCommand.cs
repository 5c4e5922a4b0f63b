using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// This class derived from ICommand provides glue between Release Notes button and View Model
    /// </summary>
    public class ReleaseNotesCommand : ICommand
    {
        /// <summary>
        /// When null, Execute does nothing. Any exception from the release notes action is
        /// swallowed there.
        /// </summary>
        private readonly Action<object> _releaseNotesAction;

        /// <summary>
        /// ReleaseNotesCommand Constructor
        /// </summary>
        /// <param name="releaseNotesCommandAction">Release Notes command action</param>
        public ReleaseNotesCommand(Action<object> releaseNotesCommandAction)
        {
            _releaseNotesAction = releaseNotesCommandAction;
        }

        /// <summary>
        /// Never raised; CanExecute is constant true, so the release notes button never needs
        /// re-evaluation.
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
                if (_releaseNotesAction != null)
                {
                    _releaseNotesAction(parameter);
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }
    }
}
