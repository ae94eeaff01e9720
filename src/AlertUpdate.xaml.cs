/*
 * Shows the prompt window that checks for a new version and offers to install it. On load it picks
 * a package source by update type. In Default mode it first asks whether the main application
 * needs an update, then either reuses an already downloaded package or fetches one on a
 * thread-pool thread. In other modes it fetches the most recent package in the background.
 * UpdateUI fills the AlertUpdateViewModel with the trimmed change log and a window height derived
 * from the line count. Update hands over to DownloadReplace with the same type; every other button
 * ends the process.
 */
using Galdebex.AutoUpdater;
using Galdebex.Updater.Properties;
using Galdebex.Updater.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Text.RegularExpressions;

namespace Galdebex.Updater
{
    /// <summary>
    /// AlertUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class AlertUpdate : Window
    {
        private UpdateType _updateType;
        AlertUpdateViewModel alertUpdateViewModel = new AlertUpdateViewModel();
        /// <summary>
        /// The type defaults to Default and is kept in _updateType so it can be passed on to
        /// DownloadReplace when the user chooses to update.
        /// </summary>
        public AlertUpdate(UpdateType updateType = UpdateType.Default)
        {
            InitializeComponent();
            this.Loaded += AlertUpdate_Loaded;
            // Lets the borderless window be dragged by pressing the left mouse button anywhere on
            // it.
            this.MouseLeftButtonDown += (sender, args) => { DragMove(); };

            this.DataContext = alertUpdateViewModel;
            _updateType = updateType;

            Localization();
        }

        void Localization()
        {
            alertUpdateViewModel.UpdateMessageText = Galdebex.Updater.Properties.Resources.RequiringLastestVersion;
        }

        private void AlertUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in the checking state until UpdateUI or the up-to-date branch replaces it:
            // the checking panel is shown, the update list and exit button are hidden, and the
            // height is 260.
            alertUpdateViewModel.UpdatesVisibility = Visibility.Hidden;
            alertUpdateViewModel.CheckUpdatsVisibility = Visibility.Visible;
            alertUpdateViewModel.Height = 260;
            alertUpdateViewModel.ExitButtonVisibility = Visibility.Hidden;
            if (_updateType == UpdateType.Default)
            {
                if (UpdaterSystem.CheckMainAppUpdate())
                {
                    // A package that was already downloaded is shown at once; otherwise the
                    // package info is fetched off the UI thread so the window stays responsive.
                    UpdatePackage updates = UpdaterSystem.GetDownloadedUpdates();
                    if (updates != null)
                    {
                        UpdateUI(updates);
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(p =>
                        {
                            updates = UpdaterSystem.GetMainAppUpdatePackage();
                            UpdateUI(updates);
                        });
                    }
                }
                else
                {
                    // No update is needed here: only the message changes and the exit button
                    // appears, and UpdateUI is not called, so the window height stays unbound.
                    alertUpdateViewModel.UpdateMessageText = Galdebex.Updater.Properties.Resources.AlreadyLatest;
                    alertUpdateViewModel.ExitButtonVisibility = Visibility.Visible;
                }
            }
            else
            {
                ThreadPool.QueueUserWorkItem(v =>
                {
                    UpdatePackage recentUpdate = UpdaterSystem.GetRecentUpdatePackage();
                    UpdateUI(recentUpdate);
                });
            }
        }

        private void UpdateUI(UpdatePackage updatePackage)
        {
            // A null package from a failed lookup, on any path, leaves the checking panel in place
            // with an error text and an exit button.
            if(updatePackage == null)
            {
                alertUpdateViewModel.UpdateMessageText = Galdebex.Updater.Properties.Resources.FailedToGetNewVersionInfo;
                alertUpdateViewModel.ExitButtonVisibility = Visibility.Visible;
                return;
            }

            alertUpdateViewModel.UpdatesVisibility = Visibility.Visible;
            alertUpdateViewModel.CheckUpdatsVisibility = Visibility.Hidden;

            //更新日志比较长，仅显示前面部分
            Match match = Regex.Match(updatePackage.Features, "(升级内容：[\\s\\S]*?)八爪鱼团队感谢您的支持！并祝您工作生活愉快！", RegexOptions.Multiline);
            // Group 1 runs from the upgrade-content heading up to, but not including, the fixed
            // closing sentence, and the lazy match stops at that sentence's first occurrence;
            // without a match the whole Features text is used.
            string content = match.Success ? match.Groups[1].Value : updatePackage.Features;
            // Empty lines are dropped, so blank separators in the log add no height.
            List<string> contents = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (updatePackage.RequireUpdate)
            {
                // For a mandatory update, the must-update notice and a blank line are put before
                // the log, and both count toward the height below.
                contents.Insert(0, string.Empty);
                contents.Insert(0, Galdebex.Updater.Properties.Resources.MustUpdate);
            }

            alertUpdateViewModel.Features = string.Join(Environment.NewLine, contents);

            int longLineCount = contents.Where(p => p.Length >= 35).Count();

            // Each line adds 13, and each line of 35 or more characters adds 13 again for
            // wrapping; for example, 5 lines with 1 long one give 230 + (5 + 1) * 13 = 308, and
            // HeightBorder becomes 208.
            alertUpdateViewModel.Height = 230 + (contents.Count + longLineCount) * 13;

            // A mandatory update hides the ignore option.
            alertUpdateViewModel.IgnoreVisibility = updatePackage.RequireUpdate ? Visibility.Hidden : Visibility.Visible;

            // UpdateUI may run on a thread-pool thread, and SetBinding is a call on the window
            // itself, so it is marshalled to the UI thread; from here on, the window height
            // follows the view model's Height.
            Dispatcher.Invoke(() =>
            {
                this.SetBinding(HeightProperty, new Binding("Height"));
            });
        }

        private void Border_MouseLeftButtonDown_Update(object sender, MouseButtonEventArgs e)
        {
            // The main application is ended before the download window starts replacing its files,
            // and the new window is shown before this one closes, so the application still has an
            // open window and keeps running.
            UpdaterSystem.ExitMainApp();
            new DownloadReplace(_updateType).Show();
            this.Close();
        }

        /// <summary>
        /// Environment.Exit(0) ends the process even while a background fetch is still running.
        /// </summary>
        private void Border_MouseLeftButtonDown_Exit(object sender, MouseButtonEventArgs e)
        {
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Ignoring the update ends the process with code 0, the same as Exit.
        /// </summary>
        private void Border_MouseLeftButtonDown_Ignore(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            Environment.Exit(0);
        }

        private void textBlock_OK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
            Environment.Exit(0);
        }
    }
}
