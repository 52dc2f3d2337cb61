// Stand-in for the phone: creates the app, opens its start page, then runs commands from standard input on the
// page's Dispatcher: show, tap NAME, type NAME TEXT, quit.
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WindowsPhoneApp1;

var app = new App();
app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
for (string line; (line = Console.ReadLine()) != null && line != "quit";)
{
    var page = (PhoneApplicationPage)app.RootFrame.Content;
    string[] words = line.Split(' ', 3);
    string text = words.Length > 2 ? words[2] : "";
    page.Dispatcher.BeginInvoke(() =>
    {
        object element = words.Length > 1 ? page.FindName(words[1]) : null;
        if (words[0] == "show")
        {
            Console.WriteLine("page " + page.GetType().Name);
            Show(page);
        }
        else if (words[0] == "tap" && element is ButtonBase button && button.IsEnabled && button.Visibility == Visibility.Visible)
            button.OnClick();
        else if (words[0] == "type" && element is TextBox box)
            box.Text = text;
        else if (words[0] == "type" && element is PasswordBox password)
            password.Password = text;
    });
}

// One line for each visible element with a name or a text.
static void Show(object element)
{
    if (element is not FrameworkElement e || e.Visibility == Visibility.Collapsed)
        return;
    string text = e switch
    {
        TextBlock t => t.Text,
        TextBox t => "[" + t.Text + "]",
        PasswordBox p => "[" + new string('*', p.Password.Length) + "]",
        ButtonBase b => "(" + b.Content + ")" + (b.IsEnabled ? "" : " disabled"),
        Image i => i.Source?.UriSource?.ToString(),
        _ => null
    };
    if (!string.IsNullOrEmpty(e.Name + text))
        Console.WriteLine(string.Join(" ", new[] { e.GetType().Name, e.Name, text }.Where(s => !string.IsNullOrEmpty(s))));
    foreach (object child in e is Panel panel ? panel.Children.ToArray() : new[] { (e as ContentControl)?.Content })
        Show(child);
}
