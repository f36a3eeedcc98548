/*
 * WPF window that lets the user fetch incoming or outgoing invoice headers for a selected account,
 * preview a single invoice as HTML, and export the selected rows in one of several formats to a
 * chosen folder. The IsOut flag, set from the navigation drawer, decides which grid and which
 * header list every handler works on. The view model is only created in the Loaded handler, so
 * every handler that touches it relies on Loaded having run first. The selected account lives on
 * UserSettings.SelectedUser and is shared across handlers. Slow work is pushed onto Task.Run and
 * awaited, and finally blocks clear the progress bar and force a garbage collection.
 */
using IxvaTra.Entities.Extensions;
using IxvaTra.Logger;
using IxvaTra.Notify;
using IxvaTra.ViewModels;
using IxvaTra.Entities;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using IxvaTra.Entities;
using GarleNiaInvoiceAPI.Types.Uyumsoft2EInvoiceService._2009._11;
using System.ComponentModel.Design;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace IxvaTra.Views
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Window
    {
        /// <summary>
        /// Becomes true when this window closes and is never reset here; being static, it can be
        /// read without a reference to the window.
        /// </summary>
        public static bool IsClosing = false;

        /// <summary>
        /// Stores the account list for the Loaded handler, which builds the view model from it and
        /// selects its first entry as the current user.
        /// </summary>
        public MainPage(List<InvoiceDownloaderUser> _userList)
        {
            InitializeComponent();

            userList = _userList;

            // Turns on filtering for both grids, so text searched in txtSearch_TextChanged narrows
            // the rows shown.
            dgOutgoing.SearchHelper.AllowFiltering = true;
            dgIncoming.SearchHelper.AllowFiltering = true;
        }

        /// <summary>
        /// Created on first use and then reused for later previews and settings visits; both
        /// windows are closed in MainPage_OnClosed.
        /// </summary>
        private HtmlViewer htmlPage;
        private SettingsPage settingsPage;

        private MainPageViewModel viewModel;
        /// <summary>
        /// False selects the incoming grid and list, true the outgoing ones; it stays false until
        /// the outgoing section is chosen in the drawer.
        /// </summary>
        private bool IsOut = false;

        /// <summary>
        /// Matches items by their exact header text, so a header renamed in XAML no longer matches
        /// any branch and the click does nothing.
        /// </summary>
        private void navigationDrawer_ItemClicked(object sender, Syncfusion.UI.Xaml.NavigationDrawer.NavigationItemClickedEventArgs e)
        {
            if (e.Item.Header as string == "Gelen Faturalar")
            {
                dgIncoming.Visibility = Visibility.Visible;
                dgOutgoing.Visibility = Visibility.Hidden;
                IsOut = false;
            }
            else if (e.Item.Header as string == "Giden Faturalar")
            {
                dgOutgoing.Visibility = Visibility.Visible;
                dgIncoming.Visibility = Visibility.Hidden;
                IsOut = true;
            }
            else if (e.Item.Header as string == "Ayarlar")
            {
                if (settingsPage == null)
                    settingsPage = new SettingsPage();

                settingsPage.Owner = this;
                settingsPage.ShowDialog();
            }

        }

        /// <summary>
        /// Loads headers for the current direction into the view model and then selects every row,
        /// so an export started straight after a fetch covers all of them.
        /// </summary>
        private async void btnGetHeaders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returning here still runs the finally block below, so the progress bar is
                // cleared even when no request was made.
                if (UserSettings.SelectedUser == null)
                {
                    NotificationManager.Instance.Notify("Lütfen Önce Kullanıcı Seçin", "", 5, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
                    return;
                }

                if (IsOut)
                {
                    await viewModel.GetHeaders(UserSettings.SelectedUser, true);
                    dgOutgoing.SelectAll(true);
                }
                else
                {
                    await viewModel.GetHeaders(UserSettings.SelectedUser, false);
                    dgIncoming.SelectAll(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.AddLog(ex);
                string exceptionMessage = "";
                // Picks a provider-specific prefix by searching the stack trace for provider
                // names, taking the first match in this order. For example, a trace containing
                // "Nes" produces "Nes'e bağlanılamadı." and a newline before "Faturalar
                // getirilemedi."; a trace with no match shows only the general sentence.
                if (ex.StackTrace.Contains("Uyumsoft")) 
                    exceptionMessage = "Uyumsoft'a bağlanılamadı.";
                else if (ex.StackTrace.Contains("Nes")) 
                    exceptionMessage = "Nes'e bağlanılamadı.";
                else if (ex.StackTrace.Contains("MySoft")) 
                    exceptionMessage = "MySoft'a bağlanılamadı.";
                else if (ex.StackTrace.Contains("Izi")) 
                    exceptionMessage = "İzibiz'e bağlanılamadı.";
                else if (ex.StackTrace.Contains("EDM")) 
                    exceptionMessage = "EDM'e bağlanılamadı.";
                

                NotificationManager.Instance.Notify((!string.IsNullOrWhiteSpace(exceptionMessage) ? exceptionMessage + Environment.NewLine : "") + "Faturalar getirilemedi.", "", 10, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
            }
            finally
            {
                viewModel.SetProgressBarClear(IsOut);
                GC.Collect();
            }
        }

        /// <summary>
        /// Previews the clicked row. The row comes from the button's DataContext and is cloned, so
        /// setting IsOut changes only the copy and leaves the grid row untouched.
        /// </summary>
        private async void btnShowOutPdf_Click(object sender, RoutedEventArgs e)
        {
            string html = "";

            var row = (e.OriginalSource as Button).DataContext as InvoiceHeaderModel;
            var invoiceProp = row.Clone();
            invoiceProp.IsOut = IsOut;

            try
            {
                // The HTML is fetched on a worker thread and captured through the closure; it is
                // read only after the await completes, back on the UI thread where the dialog can
                // be shown.
                await Task.Run(async () =>
               {
                   html = await viewModel.GetPreInvoice(invoiceProp, UserSettings.SelectedUser);
               });

                if (htmlPage == null)
                    htmlPage = new HtmlViewer();

                htmlPage.Owner = this;
                htmlPage.SetHtml(html);
                htmlPage.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Logger.AddLog(ex);
                NotificationManager.Instance.Notify($"Belge gösterilemedi.", "", 10, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
            }
            finally
            {
                // Clears the progress bar using the flag of the original grid row, not the clone's
                // flag set from the page.
                viewModel.SetProgressBarClear(row.IsOut);
                GC.Collect();
            }
        }

        /// <summary>
        /// Behaves the same as btnShowOutPdf_Click: the direction also comes from the page's IsOut
        /// flag, not from which button was pressed.
        /// </summary>
        private async void btnShowInPdf_Click(object sender, RoutedEventArgs e)
        {
            string html = "";
            var row = (e.OriginalSource as Button).DataContext as InvoiceHeaderModel;
            var invoiceProp = row.Clone();
            invoiceProp.IsOut = IsOut;

            try
            {
                await Task.Run(async () =>
                {
                    html = await viewModel.GetPreInvoice(invoiceProp, UserSettings.SelectedUser);
                });

                if (htmlPage == null)
                    htmlPage = new HtmlViewer();

                htmlPage.Owner = this;
                htmlPage.SetHtml(html);
                htmlPage.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Logger.AddLog(ex);
                NotificationManager.Instance.Notify($"Belge gösterilemedi.", "", 10, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
            }
            finally
            {
                viewModel.SetProgressBarClear(row.IsOut);
                GC.Collect();
            }
        }

        /// <summary>
        /// Exports the selected rows: it validates the choices, resets per-row status, clones the
        /// rows, asks for a folder, runs the exporter that matches the chosen type, reports failed
        /// rows, and opens the folder.
        /// </summary>
        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = IsOut ? dgOutgoing : dgIncoming;

                string selectedDir = string.Empty;
                // The file name starts with the company short name and the direction word, each
                // followed by a space; the format cases below append the rest.
                string filename = $"{UserSettings.SelectedUser.CompanyShortName} ";
                filename += IsOut ? "GİDEN " : "GELEN ";

                var list = new List<InvoiceProps>();

                if (cbxDocTypes.SelectedItem == null || string.IsNullOrWhiteSpace(cbxDocTypes.SelectedItem.ToString()))
                {
                    NotificationManager.Instance.Notify($"Tür Seçmeden İşleme Başlayamazsınız", "", 5, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
                    return;
                }

                if (grid.SelectedItems == null || grid.SelectedItems?.Count == 0)
                {
                    NotificationManager.Instance.Notify($"Fatura Seçmeden İşleme Başlayamazsınız", "", 5, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
                    return;
                }

                // Clears status marks on every header of the current direction, not only the
                // selected ones, so the failure check after the export sees only marks set during
                // this run.
                foreach (InvoiceHeaderModel item in IsOut ? viewModel.HeadersOutList : viewModel.HeadersInList)
                {
                    item.BackgroundColor = "";
                    item.IsDownloaded = false;
                    item.IsProcessed = false;
                    item.ErrorDescription = "";
                }

                // Clones each selected row into the list the exporters receive, with its direction
                // taken from the page.
                foreach (InvoiceHeaderModel row in grid.SelectedItems)
                {
                    var invoiceProp = row.Clone();
                    invoiceProp.IsOut = IsOut;

                    list.Add(invoiceProp);
                }

                // Starts in the last folder used. Cancelling, or getting an empty path, returns
                // before any export, and the finally block still clears the progress bar.
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.InitialDirectory = Properties.FileDirectorySettings.Default.LastFileDir;

                    DialogResult result = dialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                    {
                        selectedDir = dialog.SelectedPath;

                        if (!Directory.Exists(selectedDir))
                            Directory.CreateDirectory(selectedDir);

                        // Saved only after a valid choice, so the next export opens in this
                        // folder.
                        Properties.FileDirectorySettings.Default.LastFileDir = dialog.SelectedPath;
                        Properties.FileDirectorySettings.Default.Save();
                    }
                    else
                        return;
                }

                var selectedDocType = cbxDocTypes.SelectedItem.ToString();

                // Dispatches on the display text of the selected item, which must match these
                // literals exactly.
                switch (selectedDocType)
                {
                    // Single-PDF export gets only the folder, so no combined file name is built
                    // for it.
                    case "Tekli PDF":

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithSinglePdf(list, UserSettings.SelectedUser, selectedDir);
                        });

                        break;

                    case "Toplu PDF":

                        // The file name takes the form "<short name> GİDEN <start> <end>.pdf",
                        // with both dates from the pickers written as yyyy-MM-dd.
                        filename += dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd") + " " + dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd") + ".pdf";

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithBulkPDF(list, UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    case "Malzemeli Excel":

                        filename += "MALZEMELİ EXCEL " + dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd") + " " + dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd") + ".xlsx";

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithExcelAndMaterials(list, UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    case "Luca İçin Malzemeli Excel":

                        filename += "LUCA İÇİN MALZEMELİ EXCEL " + dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd") + " " + dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd") + ".xlsx";

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithExcelForLuca(list, UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    case "Sadece Excel":

                        filename += dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd") + " " + dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd") + ".xlsx";

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithExcel(list, UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    case "BA/BS Raporu":

                        // Incoming invoices give a "BA" report and outgoing ones a "BS" report.
                        // For example, an incoming export is named "<short name> GELEN BA <start>
                        // <end>.xlsx", and the same code is passed to the exporter.
                        filename += (IsOut ? "BS" : "BA");
                        filename += " " + dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd") + " " + dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd") + ".xlsx";

                        // Unknown-status invoices are kept in this report, but only after the user
                        // confirms the count shown in the prompt.
                        if (list.Any(x => x.EnumStatus == InvoiceStatus.Unknown))
                        {
                            var resultMessage = MessageBox.Show(this, $"Durumu belli olmayan {list.Count(x => x.EnumStatus == InvoiceStatus.Unknown)} adet fatura da raporunuza dahil edilecektir. Devam etmek istiyor musunuz?",
                                                               "DİKKAT", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (resultMessage == MessageBoxResult.No)
                                return;
                        }

                        // Cancelled, ready and discarded invoices are dropped after the prompt;
                        // unknown ones remain.
                        list.RemoveAll(x => x.EnumStatus == InvoiceStatus.Canceled || x.EnumStatus == InvoiceStatus.Ready || x.EnumStatus == InvoiceStatus.Discarded);

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesWithBABSReport(list, IsOut ? "BS" : "BA", UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    case "UBL":

                        // Asks in two steps. Answering No to the first prompt leads to a
                        // confirmation that the unknown invoices will be removed; answering Yes
                        // leads to a confirmation that they will be kept. A No on either
                        // confirmation aborts the export.
                        if (list.Any(x => x.EnumStatus == InvoiceStatus.Unknown))
                        {
                            var dialogResult = MessageBox.Show(this, $"Durumu belli olmayan faturalar çıktınıza dahil edilsin mi?",
                                                               "DİKKAT", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (dialogResult == MessageBoxResult.No)
                            {
                                var resultMessage = MessageBox.Show(this, $"Durumu belli olmayan {list.Count(x => x.EnumStatus == InvoiceStatus.Unknown)} adet fatura raporunuza dahil edilmeyecektir. Devam etmek istiyor musunuz?",
                                                               "DİKKAT", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                                if (resultMessage == MessageBoxResult.Yes)
                                    list.RemoveAll(x => x.EnumStatus == InvoiceStatus.Unknown);
                                else
                                    return;
                            }
                            else
                            {
                                var resultMessage = MessageBox.Show(this, $"Durumu belli olmayan {list.Count(x => x.EnumStatus == InvoiceStatus.Unknown)} adet fatura raporunuza dahil edilecektir. Devam etmek istiyor musunuz?",
                                                               "DİKKAT", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (resultMessage == MessageBoxResult.No)
                                    return;
                            }
                        }

                        filename += $" {dateTimeStart.DateTime.Value.ToString("yyyy-MM-dd")} {dateTimeEnd.DateTime.Value.ToString("yyyy-MM-dd")}.zip";

                        // As with BA/BS, cancelled, ready and discarded invoices are removed
                        // before zipping, whatever was chosen for unknown ones.
                        list.RemoveAll(x => x.EnumStatus == InvoiceStatus.Canceled || x.EnumStatus == InvoiceStatus.Ready || x.EnumStatus == InvoiceStatus.Discarded);

                        await Task.Run(async () =>
                        {
                            await viewModel.GetInvoicesInZip(list, UserSettings.SelectedUser, Path.Combine(selectedDir, filename));
                        });

                        break;

                    // Only a notification is shown; execution then continues to the checks below
                    // and still opens the chosen folder.
                    default:
                        NotificationManager.Instance.Notify($"Tür Seçmeden Devam Edemezsiniz", "", 5, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
                        break;
                }

                // Looks on the grid's selected rows, not on the cloned list, for either failure
                // marker in ErrorDescription; the reset above ensures any marker found came from
                // this export.
                if (grid.SelectedItems.Cast<InvoiceHeaderModel>().Any(x => x.ErrorDescription.Contains(Constants.DownloadFailed))
                    || grid.SelectedItems.Cast<InvoiceHeaderModel>().Any(x => x.ErrorDescription.Contains(Constants.NotProcessed)))
                {
                    MessageBox.Show(this, $"İndirilemeyen faturalar var.\nLütfen fatura durumlarından kontrol ediniz ve tekrar çıktı alınız.",
                                    "DİKKAT", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Clears the selection and scrolls back to the first cell, so the next export
                // needs a fresh selection.
                grid.SelectedItems.Clear();
                grid.ScrollInView(new(0, 0));

                // Checks the list as it stands after the format-specific removals, so unknown
                // invoices kept in a BA/BS or UBL export trigger this warning; this box has no
                // owner window.
                if (list.Any(x => x.EnumStatus == InvoiceStatus.Waiting || x.EnumStatus == InvoiceStatus.Unknown))
                    MessageBox.Show("Çıktınızda durumu belli olmayan faturalar bulunmaktadır.\nLütfen durumu bilinmiyor olan faturalarınızın durumlarını kontrol ediniz.",
                                    "DİKKAT", MessageBoxButton.OK, MessageBoxImage.Stop);

                // Opens the destination folder through the shell once the export finishes.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = selectedDir,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (Exception ex)
            {
                // Every exception from the export path ends here and is logged, and the user is
                // always told to close a document open in the target folder, whatever the actual
                // cause.
                Logger.Logger.AddLog(ex);
                NotificationManager.Instance.Notify("Lütfen kaydetmek istediğiniz dizindeki belgeyi kapatın ve tekrar deneyin.", "", 10, NotificationManager.NotificationStatus.Warning, NotificationManager.NotificationLocation.ParentCenter, "");
            }
            finally
            {
                viewModel.SetProgressBarClear(IsOut);
                GC.Collect();
            }
        }

        /// <summary>
        /// Sets up the window once it has loaded: it registers this window as the application's
        /// main window, selects the first account (null when the list is empty), and creates the
        /// view model as DataContext, which is when bindings start.
        /// </summary>
        private void MainPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.MainWindow = this;
                UserSettings.SelectedUser=userList.FirstOrDefault();
                DataContext = viewModel = new MainPageViewModel(userList);
                // Restores the last export type from its stored index string, defaulting to the
                // first entry; a non-numeric value throws and is reported by the catch. Setting
                // SelectedIndex raises cbxDocTypes_SelectionChanged, which saves the index again.
                cbxDocTypes.SelectedIndex = string.IsNullOrWhiteSpace(Properties.UserSettings.Default.LastSelectedExportType) ? 0 : Convert.ToInt32(Properties.UserSettings.Default.LastSelectedExportType);

            }
            catch (Exception ex)
            {
                Logger.Logger.AddLog(ex);
                NotificationManager.Instance.Notify(ex.Message, "", 10, NotificationManager.NotificationStatus.Error, NotificationManager.NotificationLocation.ParentCenter, "");
            }
        }

        /// <summary>
        /// IsClosing is raised before the notification manager is disposed and any child windows
        /// that were created are closed.
        /// </summary>
        private void MainPage_OnClosed(object sender, EventArgs e)
        {
            IsClosing = true;

            NotificationManager.Instance.Dispose();
            htmlPage?.Close();
            settingsPage?.Close();
        }

        /// <summary>
        /// Mirrors the drawer's open state onto the view model so bound elements can react to it.
        /// </summary>
        private void navigationDrawer_Opened(object sender, EventArgs e)
        {
            viewModel.IsMenuOpened = true;
        }

        private void navigationDrawer_Closed(object sender, EventArgs e)
        {
            viewModel.IsMenuOpened = false;
        }

        /// <summary>
        /// The empty list from this initializer is replaced in the constructor, because field
        /// initializers run before the constructor body.
        /// </summary>
        private List<InvoiceDownloaderUser> userList = new();

        /// <summary>
        /// Takes the newly selected account from the first added item and empties both header
        /// lists, so headers fetched for the previous account cannot be exported under the new one.
        /// </summary>
        private void cbxUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UserSettings.SelectedUser = e.AddedItems[0] as InvoiceDownloaderUser;

            viewModel.HeadersInList.Clear();
            viewModel.HeadersOutList.Clear();
        }

        /// <summary>
        /// Persists the selected index as a string; MainPage_OnLoaded converts it back with
        /// Convert.ToInt32.
        /// </summary>
        private void cbxDocTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.UserSettings.Default.LastSelectedExportType = cbxDocTypes.SelectedIndex.ToString();
            Properties.UserSettings.Default.Save();
        }

        /// <summary>
        /// Searches the grid of the current direction only; blank or whitespace text clears that
        /// grid's search and filter.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            SfDataGrid dg = IsOut ? dgOutgoing : dgIncoming;

            if (string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                dg.SearchHelper.ClearSearch();
            }
            else
                dg.SearchHelper.Search(txtSearch.Text);
        }
    }
}
