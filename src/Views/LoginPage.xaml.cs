/*
 * Runs the login window: on load it disables the form, prefills remembered credentials from the
 * view model, creates a shortcut and, if CheckUpdate reports true, starts the updater and shuts
 * the application down. The login button checks that both fields are filled, shaking any empty
 * one, then asks the view model to log in. On success it saves or clears the remembered
 * credentials in LoginSettings, shows MainPage with the returned user list and closes itself.
 * Failures are shown as notifications and written to error.log, and logged unless the message is
 * the login-failed one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HYInvoiceBusiness.Common;
using IxvaTra.Logger;
using IxvaTra.Notify;
using IxvaTra.Properties;
using IxvaTra.ViewModels;
using IxvaTra.Entities;
using Newtonsoft.Json;

namespace IxvaTra.Views
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Window
    {
        LoginPageViewModel viewModel;

        public LoginPage()
        {
            InitializeComponent();
            DataContext = viewModel = new LoginPageViewModel();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Elements stay disabled during the startup checks; the finally re-enables them
                // even when a check throws, and that exception is logged.
                viewModel.IsEnabledElements = false;

                var credentials = viewModel.CheckAndDeleteOldPassFiles();

                // Both values must be non-blank to prefill; if only one is present, nothing is
                // filled and the Remember me box stays unchecked.
                if (!string.IsNullOrWhiteSpace(credentials.Username) && !string.IsNullOrWhiteSpace(credentials.Password))
                {
                    txtPassword.Password = credentials.Password;
                    txtUsername.Text = credentials.Username;
                    chkBoxRememberMe.IsChecked = true;
                }

                viewModel.CreateShortcut();

                // When CheckUpdate returns true, the updater executable is started and this
                // process shuts down instead of leaving the form in use.
                if (await viewModel.CheckUpdate())
                {
                    Process.Start(AppConfig.UpdaterExe);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.AddLog(exception);
            }
            finally
            {
                viewModel.IsEnabledElements = true;
            }
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var un = txtUsername.Text;
                var pw = txtPassword.Password;

                // Both fields are checked before returning so that every empty field shakes, not
                // only the first one.
                var isValid = true;

                if (string.IsNullOrWhiteSpace(un))
                {
                    tilt(txtUsername);
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(pw))
                {
                    tilt(txtPassword);
                    isValid = false;
                }

                if (!isValid)
                    return;


                var userList = await viewModel.Login(un, pw);

                // A null user list means the login was rejected and only a warning is shown; an
                // exception from Login goes to the catch instead.
                if (userList != null)
                {
                    if (viewModel.IsChecked)
                    {
                        // Values pass through CommonMethods.GetNot before saving; the view model's
                        // IsChecked, kept in step by the checkbox handlers, decides between
                        // storing them and blanking them.
                        LoginSettings.Default.Username = HYInvoiceBusiness.Common.CommonMethods.GetNot(txtUsername.Text);
                        LoginSettings.Default.Password = HYInvoiceBusiness.Common.CommonMethods.GetNot(txtPassword.Password);
                        LoginSettings.Default.Save();
                    }
                    else
                    {
                        LoginSettings.Default.Username = "";
                        LoginSettings.Default.Password = "";
                        LoginSettings.Default.Save();
                    }

                    NotificationManager.Instance.Notify("Başarıyla Giriş Yapıldı.", "", 2, NotificationManager.NotificationStatus.Success, NotificationManager.NotificationLocation.ParentCenter, "");

                    new MainPage(userList).Show();
                    NotificationManager.Instance.Dispose();
                    this.Close();
                }
                else
                {
                    NotificationManager.Instance.Notify("Giriş Başarısız.", "", 5, NotificationManager.NotificationStatus.Warning, NotificationManager.NotificationLocation.ParentCenter, "");
                    return;
                }
            }
            catch (Exception exception)
            {
                // ReferenceLoopHandling.Ignore skips cyclic references in the exception's object
                // graph, so serializing it does not fail on them. The JSON overwrites error.log in
                // the working directory and is also passed as the notification's last argument.
                var data = JsonConvert.SerializeObject(exception, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                await File.WriteAllTextAsync("error.log", data);
                NotificationManager.Instance.Notify(exception.Message, "", 5, NotificationManager.NotificationStatus.Warning, NotificationManager.NotificationLocation.ParentCenter, data);
                // Rejected logins reported with Constants.LoginFailed are still shown to the user
                // but are not logged.
                if (exception.Message != Constants.LoginFailed)
                    Logger.Logger.AddLog(exception);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            viewModel.IsChecked = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            viewModel.IsChecked = false;
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnLogin_Click(sender, e);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void LoginPage_OnClosed(object sender, EventArgs e)
        {
            NotificationManager.Instance.Dispose();
        }

        private void txtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter )
            {
                // Null arguments are fine here, because btnLogin_Click reads only the text boxes
                // and never its sender or event arguments.
                btnLogin_Click(null, null);
            }
        }

        /// <summary>
        /// Shakes a control sideways: 0 to 25 in 75 ms, 25 to -25 in 150 ms, then -25 to 0 in 75
        /// ms, 300 ms in all. Each stage starts from the previous stage's Completed handler.
        /// </summary>
        private void tilt(Control control)
        {
            var animatonDelay = 75;
            Dispatcher.Invoke(() =>
            {

                TranslateTransform trans = new TranslateTransform();
                control.RenderTransform = trans;
                DoubleAnimation anim1 = new DoubleAnimation(0, 25, TimeSpan.FromMilliseconds(animatonDelay));
                anim1.Completed += (s, e) =>
                {
                    DoubleAnimation anim2 = new DoubleAnimation(25, -25, TimeSpan.FromMilliseconds(animatonDelay * 2));
                    anim2.Completed += (s1, e1) =>
                    {
                        DoubleAnimation anim3 = new DoubleAnimation(-25, 0, TimeSpan.FromMilliseconds(animatonDelay));
                        trans.BeginAnimation(TranslateTransform.XProperty, anim3);
                    };
                    trans.BeginAnimation(TranslateTransform.XProperty, anim2);
                };
                trans.BeginAnimation(TranslateTransform.XProperty, anim1);
            });
        }
    }
}
