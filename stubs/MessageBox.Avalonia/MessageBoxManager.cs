// Stand-in for MessageBox.Avalonia, whose served versions need Avalonia 12: the one call the
// updater makes, a small dialog with the text and an OK button.

using Avalonia.Controls;
using Avalonia.Layout;

namespace MessageBox.Avalonia;

public static class MessageBoxManager
{
    public static MessageBoxWindow GetMessageBoxStandardWindow(string title, string text) => new(title, text);
}

public class MessageBoxWindow
{
    private readonly string _title;
    private readonly string _text;

    public MessageBoxWindow(string title, string text)
    {
        _title = title;
        _text = text;
    }

    public Task ShowDialog(Window owner)
    {
        var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, Width = 80 };
        var window = new Window
        {
            Title = _title,
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxWidth = 500,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Margin = new(20),
                Spacing = 16,
                Children = { new TextBlock { Text = _text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap }, ok }
            }
        };
        ok.Click += (_, _) => window.Close();
        return window.ShowDialog(owner);
    }
}
