/*
 * Runs a WPF settings window that switches individual providers on and off, saves API users, and
 * searches, exports and imports a card list. Each provider toggle treats its label's text as the
 * current state and keeps the shared UserSettings.DisabledProviders list in step with it, so the
 * label and the list must agree. Saving, export and import set the view model busy for their whole
 * run, report failures through NotificationManager and log the exception. Closing only hides the
 * window unless MainPage.IsClosing is set, and each change of visibility reloads the card list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxvaTra.Entities;
using IxvaTra.Logger;
using IxvaTra.Notify;
using IxvaTra.ViewModels;

namespace IxvaTra.Views;

/// <summary>
/// Interaction logic for SettingsPage.xaml
/// </summary>
public partial class SettingsPage : Window
{
    /// <summary>
    /// One view model serves the window's whole lifetime. It becomes the DataContext in
    /// Window_Loaded, and because closing only hides the window, the same instance and its loaded
    /// data are reused when the window is shown again.
    /// </summary>
    private readonly SettingsPageViewModel viewModel = new();

    public SettingsPage()
    {
        InitializeComponent();
        // Each provider is displayed as off when UserSettings.DisabledProviders already holds it.
        void ShowState(Label toggleText, string name, IxvaTra.Entities.HYEntities.Providers provider)
        {
            var disabled = UserSettings.DisabledProviders.Contains(provider);
            toggleText.Content = name + (disabled ? " Kapalı" : " Açık");
            toggleText.Foreground = disabled ? Brushes.Red : Brushes.Green;
        }
        ShowState(EDMToggleText, "EDM", IxvaTra.Entities.HYEntities.Providers.Edm);
        ShowState(IzibizToggleText, "İzibiz", IxvaTra.Entities.HYEntities.Providers.IzibizEfatura);
        ShowState(UyumsoftToggleText, "Uyumsoft", IxvaTra.Entities.HYEntities.Providers.Uyumsoft);
        ShowState(NesToggleText, "NES", IxvaTra.Entities.HYEntities.Providers.Nes);
        ShowState(MysoftToggleText, "Mysoft", IxvaTra.Entities.HYEntities.Providers.MySoft);
        // Turned on once at construction, because txtSearch_TextChanged drives this grid's search
        // helper.
        dgCards.SearchHelper.AllowFiltering = true;
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The combo box lists only the second element of each ProviderList entry.
        // btnSaveUser_Click later casts the selected item to IxviRen.Providers, so that element
        // must be of that type.
        cbxIntegrator.ItemsSource =
            viewModel.ProviderList.Select(x => x.Item2);
        // The DataContext is assigned after the combo box is filled, so bindings to the view model
        // resolve only from this point on.
        DataContext = viewModel;
    }

    private void EDMToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The label text is the state: "EDM Açık" means on, so a click turns it off and records
        // Edm as disabled. Any other text counts as off, and the click turns it back on.
        if ((string)EDMToggleText.Content == "EDM Açık")
        {
            EDMToggleText.Content = "EDM Kapalı";
            EDMToggleText.Foreground = Brushes.Red;
            // The Any check keeps at most one Edm entry in the list, even if the label and list
            // were already out of step.
            if (!UserSettings.DisabledProviders.Any(x => x == IxvaTra.Entities.HYEntities.Providers.Edm))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.Edm);
        }
        else
        {
            EDMToggleText.Foreground = Brushes.Green;
            EDMToggleText.Content = "EDM Açık";
            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.Edm))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers.Edm);
        }
    }

    private void IzibizToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The label says İzibiz, but the list entry it adds or removes is IzibizEfatura.
        if ((string)IzibizToggleText.Content == "İzibiz Açık")
        {
            IzibizToggleText.Content = "İzibiz Kapalı";
            IzibizToggleText.Foreground = Brushes.Red;
            if (!UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.IzibizEfatura))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.IzibizEfatura);
        }
        else
        {
            IzibizToggleText.Foreground = Brushes.Green;
            IzibizToggleText.Content = "İzibiz Açık";
            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.IzibizEfatura))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers
                    .IzibizEfatura);
        }
    }

    private void NesToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Same pattern as EDM: exact text "NES Açık" means on, and the list holds at most one Nes
        // entry.
        if ((string)NesToggleText.Content == "NES Açık")
        {
            NesToggleText.Content = "NES Kapalı";
            NesToggleText.Foreground = Brushes.Red;
            if (!UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.Nes))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.Nes);
        }
        else
        {
            NesToggleText.Foreground = Brushes.Green;
            NesToggleText.Content = "NES Açık";
            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.Nes))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers.Nes);
        }
    }

    private void UyumsoftToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Uyumsoft is the only toggle that controls two list entries, Uyumsoft and EArchive.
        if ((string)UyumsoftToggleText.Content == "Uyumsoft Açık")
        {
            UyumsoftToggleText.Content = "Uyumsoft Kapalı";
            UyumsoftToggleText.Foreground = Brushes.Red;
            if (!UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.Uyumsoft))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.Uyumsoft);

            // EArchive is disabled together with Uyumsoft, and it is re-enabled in the else branch
            // when Uyumsoft is turned back on, whatever else added it.
            if (!UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.EArchive))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.EArchive);
        }
        else
        {
            UyumsoftToggleText.Foreground = Brushes.Green;
            UyumsoftToggleText.Content = "Uyumsoft Açık";
            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.Uyumsoft))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers.Uyumsoft);

            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.EArchive))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers.EArchive);
        }
    }

    private void MysoftToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Same text-as-state pattern, keyed on "Mysoft Açık" and the MySoft entry.
        if ((string)MysoftToggleText.Content == "Mysoft Açık")
        {
            MysoftToggleText.Content = "Mysoft Kapalı";
            MysoftToggleText.Foreground = Brushes.Red;
            if (!UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.MySoft))
                UserSettings.DisabledProviders.Add(IxvaTra.Entities.HYEntities.Providers.MySoft);
        }
        else
        {
            MysoftToggleText.Foreground = Brushes.Green;
            MysoftToggleText.Content = "Mysoft Açık";
            if (UserSettings.DisabledProviders.Any(x =>
                    x == IxvaTra.Entities.HYEntities.Providers.MySoft))
                UserSettings.DisabledProviders.Remove(IxvaTra.Entities.HYEntities.Providers.MySoft);
        }
    }

    private void SettingsPage_OnClosing(object sender, CancelEventArgs e)
    {
        // Unless the main window is shutting down, the close is cancelled and the window is
        // hidden. This keeps the instance, its view model and the toggle labels alive for reuse.
        if (MainPage.IsClosing == false)
        {
            Visibility = Visibility.Hidden;
            e.Cancel = true;
        }
    }

    private async void btnSaveUser_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            viewModel.IsBusy = true;
            var warningMessage = string.Empty;
            // Every failed check appends its own line, so a blank username, blank password and no
            // integrator produce one warning with three lines.
            if (string.IsNullOrWhiteSpace(txtApiUsername.Text))
                warningMessage += "Api kullanıcı adı boş olamaz." + Environment.NewLine;
            if (string.IsNullOrWhiteSpace(txtApiPassword.Text))
                warningMessage += "Api şifresi boş olamaz." + Environment.NewLine;
            if (cbxIntegrator.SelectedItem == null)
                warningMessage += "Entegratör seçilmeden devam edilemez." + Environment.NewLine;
            if (!string.IsNullOrWhiteSpace(warningMessage))
            {
                NotificationManager.Instance.Notify(warningMessage, "", 10, NotificationManager.NotificationStatus.Warning);
                // This return still runs the finally block, so the inputs are cleared and IsBusy
                // is reset even when only validation failed.
                return;
            }
            // The selected combo item is cast directly to the provider enum. A mismatched item
            // type throws here and is reported through the generic error path below.
            await viewModel.AddUser(txtApiUsername.Text, txtApiPassword.Text, (IxvaTra.Entities.IxviRen.Providers)cbxIntegrator.SelectedItem);
            NotificationManager.Instance.Notify("Kullanıcı oluşturuldu.", "", 5, NotificationManager.NotificationStatus.Success);
        }
        catch (Exception ex)
        {
            NotificationManager.Instance.Notify("Hata oluştu. Lütfen sistem yöneticinize başvurunuz.", "", 10, NotificationManager.NotificationStatus.Error);
            Logger.Logger.AddLog(ex);
        }
        finally
        {
            viewModel.IsBusy = false;
            // Cleared after success, failure or a validation warning alike, so a rejected entry
            // must be typed again.
            txtApiPassword.Text = string.Empty;
            txtApiUsername.Text = string.Empty;
            cbxIntegrator.SelectedItem = null;
        }
    }

    private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Text that is empty or only whitespace clears any active search instead of searching for
        // blanks.
        if (string.IsNullOrWhiteSpace(txtSearch.Text))
        {
            dgCards.SearchHelper.ClearSearch();
            return;
        }

        dgCards.SearchHelper.Search(txtSearch.Text);
    }

    private void btnExportCardExcel_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            viewModel.IsBusy = true;
            // The workbook is built before the dialog opens. If the user cancels, it is simply not
            // saved.
            var workbook = viewModel.CreateCardsExcel();
            var saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Title = "Kayıt Yeri Seçin";
            saveDialog.Filter = "Excel|*.xlsx";
            saveDialog.FileName = "Referans Excel Dosyası";
            if (saveDialog.ShowDialog() == true)
            {
                workbook.SaveAs(saveDialog.FileName);
                // Opens the folder that holds the saved file, not the file itself, through the
                // shell.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = System.IO.Path.GetDirectoryName(saveDialog.FileName),
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }
        catch (Exception ex)
        {
            NotificationManager.Instance.Notify("Hata oluştu. Lütfen sistem yöneticinize başvurunuz.", "", 10, NotificationManager.NotificationStatus.Error);
            Logger.Logger.AddLog(ex);
        }
        finally
        {
            viewModel.IsBusy = false;
        }
    }

    private async void btnImportCardExcel_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            viewModel.IsBusy = true;
            var openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Title = "Kayıt Yeri Seçin";
            openDialog.Filter = "Excel|*.xlsx";
            // Cancelling the dialog skips the import, and finally still resets IsBusy.
            if (openDialog.ShowDialog() == true)
            {
                var path = openDialog.FileName;
                // The file's extension must be .xlsx, in any case: "A.XLSX" passes, "a.xlsx.bak"
                // is rejected.
                if (!string.Equals(System.IO.Path.GetExtension(path), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    NotificationManager.Instance.Notify("Lütfen Excel Dosyası Seçin", "", 5, NotificationManager.NotificationStatus.Error);
                    return;
                }

                var resp = await viewModel.ImportCardsExcel(path);
                // The view model's tuple decides the outcome: a true status shows its message as
                // success for 5 seconds, and false shows it as an error for 10.
                NotificationManager.Instance.Notify(resp.message, "", resp.status ? 5 : 10,
                    resp.status ? NotificationManager.NotificationStatus.Success : NotificationManager.NotificationStatus.Error);
            }
        }
        catch (Exception ex)
        {
            NotificationManager.Instance.Notify("Hata oluştu. Lütfen sistem yöneticinize başvurunuz.", "", 10, NotificationManager.NotificationStatus.Error);
            Logger.Logger.AddLog(ex);
        }
        finally
        {
            viewModel.IsBusy = false;
        }
    }

    /// <summary>
    /// WPF raises this event on both showing and hiding, so the list reloads with an empty filter
    /// each time the window's visibility changes.
    /// </summary>
    private async void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        await viewModel.FillCardsList("");
    }
}
