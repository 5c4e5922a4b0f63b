/*
 * Opens a help topic when the command is bound with a string parameter. Each execution builds a
 * new HelpManager, so the help file path is resolved and checked again on every click.
 */
using System;
using System.Windows.Input;
using SoMove.FirmwareUpdateApplication.Handlers;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    public class FirmwareHelpCommand : ICommand
    {
        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute when input
        /// changes, though the answer here is always true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                // A parameter that is not a string, null included, is ignored and no help is
                // shown.
                if (parameter is string helpTopic)
                {
                    var helpManager = new HelpManager();
                    helpManager.ShowHelp(helpTopic);
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Property changed
        /// </summary>
        /// <param name="sender">property changed</param>
        /// <param name="e">property changed event arguements</param>
        private void ModelData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecute(null);
        }
    }
}
