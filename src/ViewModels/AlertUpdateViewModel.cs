/*
 * Holds the bindable state of the update prompt window, and each property set raises a change
 * notification through BaseModel. Height also drives HeightBorder, keeping the border 100 below
 * the window height. The file also holds two small commands: UpdateCommand runs a given action,
 * and IgnoreUpdateComand ends the process and is enabled only for optional updates.
 */
using Galdebex.AutoUpdater;
using System;
using System.Windows;
using System.Windows.Input;

namespace Galdebex.Updater.ViewModels
{
    public class AlertUpdateViewModel : BaseModel
    {

        private string _features;
        private int _height;
        private int _heightBorder;
        private Visibility _ignoreVisibility;
        private Visibility _updatesVisibility;
        private Visibility _checkUpdatsVisibility;
        private string _updateMessageText;
        private Visibility _exitButtonVisibility;
        public string Features
        {
            get { return _features; }
            set
            {
                _features = value;
                this.RaisePropertyChanged("Features");
            }
        }
        /// <summary>
        /// Setting Height first sets HeightBorder to value - 100 (260 gives 160), and both
        /// properties raise notifications.
        /// </summary>
        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                HeightBorder = value - 100;
                this.RaisePropertyChanged("Height");
            }
        }
        public int HeightBorder
        {
            get { return _heightBorder; }
            set
            {
                _heightBorder = value;
                this.RaisePropertyChanged("HeightBorder");
            }
        }
        public Visibility IgnoreVisibility
        {
            get { return _ignoreVisibility; }
            set
            {
                _ignoreVisibility = value;
                this.RaisePropertyChanged("IgnoreVisibility");
            }
        }

        public Visibility UpdatesVisibility
        {
            get { return _updatesVisibility; }
            set
            {
                _updatesVisibility = value;
                this.RaisePropertyChanged("UpdatesVisibility");
            }
        }

        public Visibility CheckUpdatsVisibility
        {
            get { return _checkUpdatsVisibility; }
            set
            {
                _checkUpdatsVisibility = value;
                this.RaisePropertyChanged("CheckUpdatsVisibility");
            }
        }

        public string UpdateMessageText
        {
            get
            {
                return _updateMessageText;
            }
            set
            {
                _updateMessageText = value;
                this.RaisePropertyChanged("UpdateMessageText");
            }
        }

        public Visibility ExitButtonVisibility
        {
            get { return _exitButtonVisibility; }
            set
            {
                _exitButtonVisibility = value;
                this.RaisePropertyChanged("ExitButtonVisibility");
            }
        }

        /// <summary>
        /// Starts at 260, so HeightBorder is 160 before the window's Loaded handler runs.
        /// </summary>
        public AlertUpdateViewModel()
        {
            Height = 260;
        }


    }

    /// <summary>
    /// Runs the action given to the constructor; it is always executable and never raises
    /// CanExecuteChanged.
    /// </summary>
    public class UpdateCommand : ICommand
    {
        Action _command;
        public UpdateCommand(Action update)
        {
            _command = update;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _command();
        }
    }

    /// <summary>
    /// The package must not be null, because CanExecute reads its RequireUpdate flag, so a
    /// mandatory update cannot be ignored.
    /// </summary>
    public class IgnoreUpdateComand : ICommand
    {
        UpdatePackage _ignoreUpdatePackage;
        public IgnoreUpdateComand(UpdatePackage ignorePackage)
        {
            _ignoreUpdatePackage = ignorePackage;
        }
        public bool CanExecute(object parameter)
        {
            return !_ignoreUpdatePackage.RequireUpdate;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Ignoring simply ends the process with code 0, and nothing about the package is recorded.
        /// </summary>
        public void Execute(object parameter)
        {
            Environment.Exit(0);
        }
    }

}
