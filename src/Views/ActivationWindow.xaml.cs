/*
 * A modal key-entry window. The player types a key and DirectLicence.ActivateAsync checks it;
 * success closes the window with DialogResult true, while failure shows the returned message and
 * lets the player try again. Two buttons open web pages in the default browser.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using IslandGolf.Services;

namespace IslandGolf;

/// <summary>
/// The light activation window for the website build.
/// </summary>
public partial class ActivationWindow : Window
{
    private readonly DirectLicence _licence;

    public ActivationWindow(DirectLicence licence)
    {
        InitializeComponent();
        _licence = licence;
        // The licence's notice is shown only when it is non-empty.
        if (licence.Notice is { Length: > 0 } notice)
        {
            NoticeText.Text = notice;
            NoticeText.Visibility = Visibility.Visible;
        }
        Loaded += (_, _) => KeyBox.Focus();
    }

    /// <summary>
    /// Input that is only whitespace keeps the button disabled, though the untrimmed text is what
    /// gets sent.
    /// </summary>
    private void KeyBox_TextChanged(object sender, TextChangedEventArgs e) =>
        ActivateButton.IsEnabled = KeyBox.Text.Trim().Length > 0;

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        // Inputs are disabled during the await so the key cannot be submitted twice.
        ActivateButton.IsEnabled = false;
        KeyBox.IsEnabled = false;
        ResultText.Visibility = Visibility.Collapsed;

        var result = await _licence.ActivateAsync(KeyBox.Text);

        if (result.Ok)
        {
            DialogResult = true;
            return;
        }

        ResultText.Text = result.Message;
        ResultText.Visibility = Visibility.Visible;
        KeyBox.IsEnabled = true;
        ActivateButton.IsEnabled = true;
        KeyBox.Focus();
    }

    private void Buy_Click(object sender, RoutedEventArgs e) =>
        Open("https://vendor.example/islandgolf/buy/");

    private void FindKey_Click(object sender, RoutedEventArgs e) =>
        Open("https://vendor.example/islandgolf/key/");

    private static void Open(string url)
    {
        try
        {
            // Shell execute opens the address in the default browser; a failure to start it is
            // ignored.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
        }
    }
}
