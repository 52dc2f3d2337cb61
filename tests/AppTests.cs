using Microsoft.AspNetCore.Builder;
using Microsoft.Phone.Controls;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WindowsPhoneApp1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the site stand-in with two users and a post of each, then the app as the emulator starts it.
public sealed class AppTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and site.Urls holds the actual address once Start
    /// returns.
    /// </summary>
    readonly WebApplication site = WapSite.Start(["--urls", "http://127.0.0.1:0", "--user", "ann:pw1", "--user", "bob:pw2"]);
    readonly HttpClient http;
    readonly StringWriter console = new StringWriter();
    readonly App app;

    public AppTests()
    {
        http = new HttpClient { BaseAddress = new Uri(site.Urls.First()) };
        SitePublish("ann", "pw1", "first");
        SitePublish("bob", "pw2", "second");
        // The site answers by path alone, so any host the app asks for ends up at it.
        WebRequest.DefaultWebProxy = new WebProxy(site.Urls.First());
        Console.SetOut(console);
        // These App fields are static, so they would otherwise carry one test's sign-in into the
        // next.
        App.Loged = App.Owner = false;
        App.Cookies = null;
        App.Query = App.PublishUrl = null;
        app = new App();
        app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
    }

    public void Dispose() => site.StopAsync().Wait();

    PhoneApplicationPage Page => (PhoneApplicationPage)app.RootFrame.Content;
    T Find<T>(string name) => (T)Page.FindName(name);
    /// <summary>
    /// In the stub, BeginInvoke runs under the dispatcher lock, so the action has finished when
    /// OnPage returns.
    /// </summary>
    void OnPage(Action action) => Page.Dispatcher.BeginInvoke(action);
    void Tap(string name) => OnPage(() => Find<ButtonBase>(name).OnClick());
    string[] Posts() => Find<Grid>("grid1").Children.OfType<TextBlock>().Select(t => t.Text).ToArray();
    /// <summary>
    /// The site ends every post with &amp;nbsp;, and a request without gsid lists all users' posts;
    /// after setup this gives 2.
    /// </summary>
    int SitePosts() => Regex.Matches(http.GetStringAsync("/").Result, "&nbsp;").Count;

    // Polls on the page's Dispatcher until the condition holds.
    void Until(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(15);
        for (bool done = false; !done; Thread.Sleep(20))
        {
            OnPage(() => done = condition());
            // The assertion fails only once the deadline has passed with the condition still
            // false.
            Assert.True(done || DateTime.Now < end, "timed out");
        }
    }

    string SiteSignIn(string user, string password)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["mobile"] = user, ["password"] = password });
        return Regex.Match(http.PostAsync("/prog/wapsite/sso/login_submit.php", form).Result.Content.ReadAsStringAsync().Result, "gsid=(\\w+)").Value;
    }

    void SitePublish(string user, string password, string text)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["act"] = "add", ["content"] = text });
        // Each SiteSignIn replaces that user's token, so any gsid handed out earlier stops
        // working.
        http.PostAsync("/dpool/ttt/mblogDeal.php?" + SiteSignIn(user, password), form).Wait();
    }

    void SignIn(string user, string password)
    {
        // While signed out, tab2 is expected to bring up the Login page whose fields are filled
        // next.
        Tap("tab2");
        OnPage(() => Find<TextBox>("txtUN").Text = user);
        OnPage(() => Find<PasswordBox>("txtPW").Password = password);
        Tap("button1");
    }

    [Fact]
    public void PublicListShowsEveryPostNewestFirstAndRefreshes()
    {
        Until(() => Posts().Length == 2);
        // Bob published after ann, so his post comes first, and the avatar URLs carry uids 1002
        // and 1001.
        Assert.Equal(["【bob】:second", "【ann】:first"], Posts());
        Assert.Equal(["http://tp4.sinaimg.cn/1002/50/1287741166/0", "http://tp4.sinaimg.cn/1001/50/1287741166/0"],
            Find<Grid>("grid1").Children.OfType<Image>().Select(i => i.Source.UriSource.ToString()));

        SitePublish("ann", "pw1", "third");
        Tap("btnRefresh");
        Until(() => Posts().Length == 3);
        Assert.Equal(["【ann】:third", "【bob】:second", "【ann】:first"], Posts());
    }

    [Fact]
    public void SignInRefusesAWrongPasswordAndOpensTheOwnList()
    {
        // Nothing listens on port 1, so this first attempt fails before reaching the site, and
        // button1 must come back enabled.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        SignIn("ann", "wrong");
        Until(() => Find<Button>("button1").IsEnabled);
        WebRequest.DefaultWebProxy = new WebProxy(site.Urls.First());

        Tap("button1");
        Assert.IsType<Login>(Page);
        Until(() => Find<TextBlock>("textBlock3").Text == "用户名或密码错误！" && Find<Button>("button1").IsEnabled);

        OnPage(() => Find<PasswordBox>("txtPW").Password = "pw1");
        Tap("button1");
        Until(() => Page is MainPage && Posts().Length == 1);
        Assert.Equal(["【ann】:first"], Posts());
        Assert.Equal(">我的微博", Find<HyperlinkButton>("tab2").Content);
        Assert.Equal(Visibility.Visible, Find<TextBox>("txtCon").Visibility);
        Assert.Equal(Visibility.Visible, Find<Button>("btnAdd").Visibility);
        Assert.Matches("^gsid=\\w+&vt=1$", App.Query);
    }

    [Fact]
    public void PublishGoesToTheOwnPageAddressAndReportsTheAnswer()
    {
        SignIn("bob", "pw2");
        Until(() => Page is MainPage && Posts().Length == 1);
        // The &amp; entities in the list's go href become plain ampersands, giving
        // mblogDeal.php?st=1&gsid=…&vt=1.
        Assert.Equal("mblogDeal.php?st=1&" + App.Query, App.PublishUrl);

        Tap("btnAdd");
        Assert.Contains("MessageBox: 请输入您要发布的内容！", console.ToString());
        // An empty text is refused on the page, so no request reaches the site.
        Assert.Equal(2, SitePosts());

        OnPage(() => Find<TextBox>("txtCon").Text = "你好 world");
        Tap("btnAdd");
        Until(() => Posts().Length == 2);
        Assert.Equal(["【bob】:你好 world", "【bob】:second"], Posts());
        Assert.Contains("MessageBox: 发布成功！", console.ToString());
        Assert.Equal("", Find<TextBox>("txtCon").Text);
        Assert.Equal(3, SitePosts());

        // This gives bob a new token, so the app's gsid is rejected and the site answers 发布失败.
        SiteSignIn("bob", "pw2");
        OnPage(() => Find<TextBox>("txtCon").Text = "again");
        Tap("btnAdd");
        Until(() => console.ToString().Contains("MessageBox: 发布失败！"));
        Assert.Equal(3, SitePosts());
    }

    [Fact]
    public void SwitchingTabsReplacesTheList()
    {
        SignIn("ann", "pw1");
        Until(() => Page is MainPage && Posts().Length == 1);
        Tap("tab1");
        Until(() => Posts().Length == 2);
        Tap("tab2");
        Until(() => Posts().Length == 1);
        Assert.Equal(["【ann】:first"], Posts());
        // After two list reloads the grid still holds a single row definition, so the rows are
        // replaced rather than added.
        Assert.Single(Find<Grid>("grid1").RowDefinitions);
    }
}
