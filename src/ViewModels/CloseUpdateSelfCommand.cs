/*
 * Command that is always enabled and, when executed, ends the whole updater process with exit code
 * 0.
 */
using System;
using System.Windows.Input;

namespace Galdebex.Updater.ViewModels
{
    public class CloseUpdateSelfCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Environment.Exit(0);
        }
    }
}
