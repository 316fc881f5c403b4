/*
 * Commands that open the info and settings windows from the main window. The info window is a
 * shared instance, while the settings window is created on first use and then kept and reused.
 * Before either window is shown, its owner is set to the current main window if it differs, so the
 * child stays tied to it. The window is then made visible rather than shown modally.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using OSACommunicationAssistant.Views;
using System.Windows;

namespace OSACommunicationAssistant.ViewModels
{
    internal partial class MainWindowViewModel : ObservableRecipient
    {
        private InfoWindowView _infoWindowView => InfoWindowView.Instance;
        private AppConfigWindowView _appConfigWindowView;

        #region Commands
        [RelayCommand]
        private void ShowInfoWindow()
        {
            App.Logger.MethodStartLog(LogLevel.Info);
            //每次都设置，确保Owner正确
            var mainWindow = Application.Current.MainWindow;
            if (_infoWindowView.Owner != mainWindow)
            {
                _infoWindowView.Owner = mainWindow;
            }
            _infoWindowView.Visibility = Visibility.Visible;
        }
        [RelayCommand]
        private void ShowAppConfigWindow()
        {
            App.Logger.MethodStartLog(LogLevel.Info);
            _appConfigWindowView ??= new AppConfigWindowView();
            //每次都设置，确保Owner正确
            var mainWindow = Application.Current.MainWindow;
            if (_appConfigWindowView.Owner != mainWindow)
            {
                _appConfigWindowView.Owner = mainWindow;
            }
            _appConfigWindowView.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
