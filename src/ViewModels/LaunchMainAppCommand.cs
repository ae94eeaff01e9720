/*
 * Always-enabled command that calls the action it was built with; DownloadReplaceViewModel
 * supplies UpdaterSystem.LaunchMainApp. It never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;
using Galdebex.AutoUpdater;

namespace Galdebex.Updater.ViewModels
{
    public class LaunchMainAppCommand : ICommand
    {
        Action launchMainApp;
        public LaunchMainAppCommand(Action launchMainApp)
        {
            this.launchMainApp = launchMainApp;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            launchMainApp();
        }
    }
}
