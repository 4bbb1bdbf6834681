using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Summary of the family version checks of a document (WPF window built in code): one row per checked
    /// family with its name, the latest version and the state; a family with a new or test version offers
    /// a download, which is handed to the FamilyDownloaded handlers.
    /// </summary>
    internal class SummaryDialog : Window
    {
        /// <summary>
        /// Raised when a new version of a family has been downloaded into a temporary file.
        /// </summary>
        public event FamilyDownloadedHandler FamilyDownloaded;

        /// <summary>
        /// Rows of the dialog.
        /// </summary>
        public StackPanel StackContent { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SummaryDialog()
        {
            Title = "BIM Update - aktualizace rodin";
            Width = 640;
            MaxHeight = 600;
            // The height follows the rows up to 600, after which the scroll viewer scrolls.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;

            StackContent = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(10)
            };

            // IsCancel also closes the window on Esc.
            Button closeButton = new Button
            {
                Content = "Zavřít",
                Width = 90,
                Margin = new Thickness(10),
                HorizontalAlignment = HorizontalAlignment.Right,
                IsCancel = true
            };
            closeButton.Click += (sender, e) => Close();

            DockPanel root = new DockPanel();
            // The button must be added before the scroll viewer. DockPanel fills its remaining
            // space with the last child.
            DockPanel.SetDock(closeButton, Dock.Bottom);
            root.Children.Add(closeButton);
            root.Children.Add(new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = StackContent
            });
            Content = root;
        }

        /// <summary>
        /// Adds a row for one version check.
        /// </summary>
        public void AddFamily(VersionCheckState check)
        {
            Grid row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            // The name column takes what is left after the 340 fixed units, minus margins.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

            AddCell(row, 0, new TextBlock { Text = check.familyName, TextTrimming = TextTrimming.CharacterEllipsis });
            AddCell(row, 1, new TextBlock { Text = check.version });
            TextBlock state = new TextBlock { Text = GetStateText(check.upToDate) };
            AddCell(row, 2, state);

            // Only a new or test version with a URL gets a download button.
            if ((check.upToDate == UpToDate.NewVersionAvailable || check.upToDate == UpToDate.TestVersion) &&
                !string.IsNullOrEmpty(check.downloadUrl))
            {
                Button download = new Button { Content = "Stáhnout" };
                download.Click += (sender, e) =>
                {
                    // Disabled during the download to stop a second click. It stays disabled after
                    // success and is enabled again after a failure.
                    download.IsEnabled = false;
                    // Runs synchronously on the UI thread, so the window does not respond until
                    // the download and handlers finish.
                    if (Download(check))
                    {
                        state.Text = "Aktualizováno";
                    }
                    else
                    {
                        download.IsEnabled = true;
                    }
                };
                AddCell(row, 3, download);
            }

            StackContent.Children.Add(row);
        }

        private static void AddCell(Grid row, int column, UIElement cell)
        {
            // Only framework elements take a margin and alignment; other elements are placed as
            // they are.
            if (cell is FrameworkElement element)
            {
                element.Margin = new Thickness(2);
                element.VerticalAlignment = VerticalAlignment.Center;
            }
            Grid.SetColumn(cell, column);
            row.Children.Add(cell);
        }

        private static string GetStateText(UpToDate upToDate)
        {
            switch (upToDate)
            {
                case UpToDate.UpToDate:
                    return "Aktuální";
                case UpToDate.NewVersionAvailable:
                    return "Dostupná nová verze";
                case UpToDate.TestVersion:
                    return "Testovací verze";
                default:
                    return "Neznámý stav";
            }
        }

        /// <summary>
        /// Downloads the new version into a temporary file and hands it to the FamilyDownloaded handlers;
        /// a failure (download or handler) is shown. Returns true on success.
        /// </summary>
        private bool Download(VersionCheckState check)
        {
            string tmpPath = null;
            Cursor = Cursors.Wait;
            try
            {
                // GetTempFileName creates an empty file, which DownloadFile then overwrites.
                tmpPath = Path.GetTempFileName();
                string fileName;
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(check.downloadUrl, tmpPath);
                    // The headers are read before the client is disposed.
                    fileName = GetFileName(webClient.ResponseHeaders, check);
                }

                // Handlers run synchronously, and their exceptions reach the catch below. With no
                // handler, the call still returns true.
                FamilyDownloaded?.Invoke(check, tmpPath, fileName, check.familyName);
                return true;
            }
            catch (Exception ex)
            {
                // A handler may already have moved or deleted the file, so its existence is
                // checked first.
                if (tmpPath != null && File.Exists(tmpPath))
                {
                    File.Delete(tmpPath);
                }
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                // A null cursor restores the window's default cursor.
                Cursor = null;
            }
        }

        /// <summary>
        /// File name of the download: from the Content-Disposition header, else the last segment of the URL,
        /// else the family name with .rfa. Directory parts are dropped.
        /// </summary>
        private static string GetFileName(NameValueCollection headers, VersionCheckState check)
        {
            string name = null;

            string disposition = headers != null ? headers["Content-Disposition"] : null;
            if (!string.IsNullOrEmpty(disposition))
            {
                try
                {
                    // An unparsable header is ignored, and the URL path is used instead.
                    name = new ContentDisposition(disposition).FileName;
                }
                catch (FormatException)
                { }
            }

            if (string.IsNullOrEmpty(name))
            {
                // For example, ".../download/Door%20A.rfa" gives "/download/Door A.rfa". A path
                // ending in "/" leaves no name, so the family name is used.
                name = Uri.UnescapeDataString(new Uri(check.downloadUrl).AbsolutePath);
            }

            // Backslashes become slashes, so every directory part is dropped; for example,
            // "..\x.rfa" becomes "x.rfa".
            name = Path.GetFileName(name.Replace('\\', '/'));
            if (string.IsNullOrEmpty(name))
            {
                name = check.familyName + ".rfa";
            }

            return name;
        }
    }
}
