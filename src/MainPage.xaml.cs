/*
 * Shows a feed of posts scraped from the mobile site in a grid, with two tabs: a public hot feed
 * and the user's own feed. GetNews picks the URL from App.Owner and App.Loged, and sends the user
 * to Login if the own feed is asked for without a session. DoCallback records the publish link
 * when logged in and passes the markup to ParseHtml on the UI thread, which rebuilds the grid rows
 * through FillGrid. btnAdd posts text, and PublishCallback reuses DoCallback to redraw the feed
 * from the reply.
 */
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace WindowsPhoneApp1
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Replaced by a new helper on each request, so every request gets its own Data and
        /// callback.
        /// </summary>
        WebHelper web = new WebHelper();
        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            GetNews();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            GetNews();
        }

        private void GetNews()
        {
            string url = "http://t.sina.cn/";
            // The ">" prefix marks the active tab; the defaults describe the public feed.
            tab1.Content=">热门";
            tab2.Content = "我的微博";
            
            txtCon.Visibility = Visibility.Collapsed;
            btnAdd.Visibility = Visibility.Collapsed;
            
            web = new WebHelper();
            web.CallBack = new WebHelper.WebCallBack(DoCallback);
            // Null Data forces a GET.
            web.Data = null;
            if (App.Owner)
            {
                // Both are needed because the query captured at login is appended to the feed URL.
                if (App.Loged==true && !string.IsNullOrEmpty(App.Query))
                {
                    url = "http://t.sina.cn?gotoreg=1&pos=1&" + App.Query;
                    tab1.Content = "热门";
                    tab2.Content = ">我的微博";
                    txtCon.Visibility = Visibility.Visible;
                    btnAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    // Clearing the flag makes the tab and publish handlers route to Login as well.
                    App.Loged = false;
                    NavigationService.Navigate(new Uri("/Login.xaml", UriKind.Relative));
                    return;
                    
                }
            }
            web.DoRequest(url);
        }

        private void DoCallback(string html)
        {
            // Runs on the response thread. The first go href on the page is kept as the publish
            // path only when logged in.
            if (App.Loged)
            {
                Regex rPost = new Regex(@"(?i)<go href=""(.+?)""");
                var m = rPost.Match(html);
                if (m.Success)
                {
                    App.PublishUrl = m.Groups[1].Value.Replace("&amp;","&");
                }
            }
            this.Dispatcher.BeginInvoke(delegate
            {
                ParseHtml(html);

            });
        }
        private void ParseHtml(string str)
        {
            // Group 1 is the numeric uid, group 3 the link text shown as the name, and group 4 the
            // lazily matched body up to the first &nbsp;.
            Regex r = new Regex(@"(?i)<br /><a href=""home\.php\?uid=(\d+)([^""]+)"">([^<]+)</a>(.+?)&nbsp;");
            Regex rep = new Regex("<.+?>");
            // Children and rows are both cleared, so a refresh replaces the grid instead of
            // stacking on it.
            grid1.Children.Clear();
            grid1.RowDefinitions.Clear();
            var m = r.Match(str);
            int i = 0;
            while (m.Success)
            {
                string uid = m.Groups[1].Value;
                // For example, the name "Ann" and the body "hi <b>x</b>" give "【Ann】hi x".
                string msg = string.Format("【{0}】{1}", m.Groups[3].Value, rep.Replace(m.Groups[4].Value, ""));
                FillGrid(i, uid, msg);
                i++;
                // The next search starts after the previous match, so matches never overlap; with
                // no match the grid stays empty.
                m = r.Match(str, m.Index + m.Length);

            }
        }
        /// <summary>
        /// Adds one row per call, so r must equal the row count before the call. ParseHtml keeps
        /// this by counting from 0 after clearing.
        /// </summary>
        private void FillGrid(int r,string uid,string msg)
        {
            RowDefinition row = new RowDefinition();
            grid1.RowDefinitions.Add(row);
            
            Image img = new Image();
            img.Width = 90;
            img.Height = 90;
            img.Margin = new Thickness(6, 16, 0, 20);
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.VerticalAlignment = VerticalAlignment.Top;
            BitmapImage src = new BitmapImage();
            // The avatar address is built from the uid captured by the regex.
            src.UriSource = new Uri("http://tp4.sinaimg.cn/"+uid+"/50/1287741166/0");
            img.Source = src;
            Grid.SetColumn(img, 0);
            Grid.SetRow(img, r);
            grid1.Children.Add(img);
            

            TextBlock txt = new TextBlock();
            txt.Width = 340;
            // The image and the text share column 0 and row r; the left margin moves the text past
            // the avatar.
            txt.Margin = new Thickness(90, 10, 0, 20);
            txt.TextWrapping = TextWrapping.Wrap;
            txt.Text = msg;
            Grid.SetColumn(txt, 0);
            Grid.SetRow(txt, r);
            grid1.Children.Add(txt);
        }

        private void tab1_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Owner makes GetNews fetch the public feed whether or not a session exists.
            App.Owner = false;
            GetNews();
        }

        private void tab2_Click(object sender, RoutedEventArgs e)
        {
            // Owner is set before any redirect, so the next GetNews after login picks the own
            // feed.
            App.Owner = true;
            if (!App.Loged)
            {
                NavigationService.Navigate(new Uri("/Login.xaml", UriKind.Relative));
            }
            else
                GetNews();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

            // Trim rejects text that is only whitespace.
            if (txtCon.Text.Trim() == string.Empty)
            {
                MessageBox.Show("请输入您要发布的内容！");
                return;
            }
            if (!App.Loged)
            {
                NavigationService.Navigate(new Uri("/Login.xaml", UriKind.Relative));
                return;
            }
            //拼接URL
            btnAdd.IsEnabled = false;
            string url = "http://t.sina.cn/dpool/ttt/";
            // Without a captured publish link, a fixed path plus App.Query is used instead.
            if (string.IsNullOrEmpty(App.PublishUrl))
                url +="mblogDeal.php?st=795e&" + App.Query;
            else url += App.PublishUrl;
            //拼接POST数据
            string data = "act=add&rl=0&content=" + HttpUtility.UrlEncode(txtCon.Text);
            //调用发表
            web = new WebHelper();
            web.CallBack = new WebHelper.WebCallBack(PublishCallback);
            web.Data = data;
            web.DoRequest(url);

        }
        /// <summary>
        /// Runs on the response thread. The button and the box are reset whatever the outcome, and
        /// success is detected only by that link text in the reply.
        /// </summary>
        private void PublishCallback(string html)
        {
            this.Dispatcher.BeginInvoke(delegate {
                btnAdd.IsEnabled = true;
                txtCon.Text = "";
            });
            if (html.Contains(">发布成功!</a>"))
            {
                this.Dispatcher.BeginInvoke(delegate { MessageBox.Show("发布成功！"); });
                // The reply page is parsed like a feed, so the grid shows it without another
                // request.
                DoCallback(html);
                return;
            }
            this.Dispatcher.BeginInvoke(delegate { MessageBox.Show("发布失败！"); });
        }
    }
}
