/*
 * Builds the crash question window from a CrashPrompt, changing its heading, message and visible
 * controls by mode, then waits for the player. Show is the only way in: it builds the window,
 * shows it modally, and reads the boxes after it closes to make a CrashAnswer; only the Send
 * button gives a true answer.
 */
using System.Windows;
using BravoTra.Diagnostics;

namespace IslandGolf;

/// <summary>
/// Asks the player whether to send a crash report or the log, with a note and a way to reach them.
/// Closing it means don't send.
/// </summary>
public partial class CrashDialog : Window
{
    private CrashDialog(CrashPrompt prompt)
    {
        // The named controls are created here from the XAML, so this must run before any of them
        // is set.
        InitializeComponent();
        Title = prompt.AppName;
        DetailsBox.Text = prompt.Details;
        AlwaysSendBox.IsChecked = prompt.AlwaysSend;

        // A mode not listed here keeps the layout and text from the XAML.
        switch (prompt.Mode)
        {
            case CrashPromptMode.Crash:
                HeadingText.Text = $"{prompt.AppName} stopped working";
                MessageText.Text = "Sending the report helps put it right. Your user name, computer name and folders are left out of it.";
                break;
            case CrashPromptMode.Pending:
                HeadingText.Text = "A report from last time wasn't sent";
                MessageText.Text = $"{prompt.AppName} stopped working last time. Send the report now?";
                break;
            case CrashPromptMode.SendLogs:
                HeadingText.Text = "Send the log";
                MessageText.Text = "Tell us what happened; the game's recent log goes with your note.";
                // The box is hidden, but Show still reads it, so it returns prompt.AlwaysSend
                // unchanged.
                AlwaysSendBox.Visibility = Visibility.Collapsed;
                CloseButton.Content = "Cancel";
                break;
            case CrashPromptMode.CrashAlreadySent:
                HeadingText.Text = $"{prompt.AppName} stopped working";
                MessageText.Text = "A report has been sent. Sorry for the trouble.";
                DetailsPanel.Visibility = Visibility.Collapsed;
                AskPanel.Visibility = Visibility.Collapsed;
                // With Send hidden, this mode can only close, so Show always returns Send as
                // false.
                SendButton.Visibility = Visibility.Collapsed;
                CloseButton.Content = "OK";
                CloseButton.IsDefault = true;
                break;
        }
    }

    /// <summary>Shows the question and waits for the answer; closing the window is don't send.</summary>
    public static CrashAnswer Show(CrashPrompt prompt)
    {
        var dialog = new CrashDialog(prompt);
        // ShowDialog gives false or null when the window is closed any way but Send.
        var send = dialog.ShowDialog() == true;
        // Note and contact are trimmed, and blank or whitespace-only text becomes null; "  hi "
        // becomes "hi".
        return new CrashAnswer(
            send,
            dialog.AlwaysSendBox.IsChecked == true,
            string.IsNullOrWhiteSpace(dialog.NoteBox.Text) ? null : dialog.NoteBox.Text.Trim(),
            string.IsNullOrWhiteSpace(dialog.ContactBox.Text) ? null : dialog.ContactBox.Text.Trim());
    }

    /// <summary>
    /// Setting DialogResult closes the modal window and makes ShowDialog return true.
    /// </summary>
    private void Send_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
