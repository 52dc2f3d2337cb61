/*
 * A login page that posts the typed account and password as a form through WebHelper, then
 * searches the reply for a redirect tag. On a match it stores the redirect's query in App.Query,
 * sets App.Loged and goes to MainPage. Otherwise it shows an error and re-enables the button. The
 * reply arrives off the UI thread, so UI changes go through the Dispatcher.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace WindowsPhoneApp1
{
    public partial class Login : PhoneApplicationPage
    {
        public Login()
        {
            InitializeComponent();
            txtUN.Text= "someone@mail.example";
            txtPW.Password = "";
        }
        WebHelper web;
        private void DoLogin()
        {
            // Disabled to block a second submit while the request is pending; it is re-enabled
            // only on the failure path.
            button1.IsEnabled = false;
            web = new WebHelper();
            web.CallBack = new WebHelper.WebCallBack(Logined);
            string url = "http://3g.sina.com.cn/prog/wapsite/sso/login_submit.php?rand=136369339&backURL=%2f&backTitle=t.sina&vt=1";
            string data = "mobile={0}&password={1}&remember=on&backURL=/&backTitle=t.sina&submit=1";
            // Both values are URL-encoded, so an & or = in the password cannot split the form
            // fields.
            data = string.Format(data, HttpUtility.UrlEncode(txtUN.Text), HttpUtility.UrlEncode(txtPW.Password));
            // A non-empty Data makes DoRequest send a POST.
            web.Data = data;
            web.DoRequest(url);
        }
        private void Logined(string html)
        {
            // The lazy group captures the go element's href up to the first quote.
            Regex r = new Regex(@"(?i)<go href=""(.+?)"" />");
            var m = r.Match(html);
            if (!m.Success)
            {
                // The error text says the user name or password is wrong.
                this.Dispatcher.BeginInvoke(delegate
                {
                    textBlock3.Text = "用户名或密码错误！";
                    button1.IsEnabled = true;
                });
            }
            else
            {
                // Drops the first two characters and decodes only &amp;. For example, an href of
                // "p?a=1&amp;b=2" becomes "a=1&b=2".
                string url = m.Groups[1].Value.Substring(2).Replace("&amp;","&");
                App.Query = url;
                App.Loged = true;
                this.Dispatcher.BeginInvoke(delegate
                {
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                });
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
            
        }
    }
}
