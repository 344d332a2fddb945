/*
 * Code-behind for the shell's main window, which binds to the MainViewModel singleton and hands
 * its content frame to that view model so that later navigation goes through it. Its handlers
 * forward password, log-saving and restart actions to the view model and return to the Start page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.Tpu.Shell
{
    public partial class MainWindow : Window
    {
        private MainViewModel _mainvm;

        public MainViewModel MainVM
        {
            get => _mainvm;
            set => _mainvm = value;
        }

        public MainWindow()
        {
            // DataContext is set before InitializeComponent so that bindings created while the
            // XAML loads resolve against the singleton.
            DataContext = MainVM = MainViewModel.Instance;
            InitializeComponent();
            // The named frame exists only after InitializeComponent, so the view model's frame
            // reference has to be assigned here, before the first navigation.
            MainViewModel.Instance.ContentFrame = ContentFrame;
            ContentFrame.Navigate(new Start());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainVM.Init();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Log.Information("Navigate to start page");
            MainVM.ContentFrame.Navigate(new Start());
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // The password is copied as a SecureString in the handler because
                // PasswordBox.Password is not a bindable dependency property.
                viewModel.Password = this.passwordBox.SecurePassword;
            }
        }
        private void PasswordBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Set focus to username textbox when the password dialog is shown
            if (e.NewValue is true)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.userNameTextBox.Focus()), Array.Empty<object>());
        }
        private void contextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            contextMenu.IsOpen = !contextMenu.IsOpen;
            // StaysOpen follows IsOpen, so an opened menu stays open on outside clicks, and
            // closing it through the button turns that off again.
            contextMenu.StaysOpen = contextMenu.IsOpen;
        }

        private async void saveLogsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                await viewModel.SaveLogs().ConfigureAwait(false);
            }
        }

        private void restartMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.ShowHideRestartConfirmationDialog(true);
            }
        }
    }
}
