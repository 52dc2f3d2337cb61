// Stand-in for the WAP microblog site the app calls (sign-in at 3g.sina.com.cn, lists and publishing at t.sina.cn),
// a server that can't be had here. The app reaches it through the HTTP proxy setting; it answers by path.
// Users come as repeated --user NAME:PASSWORD, with uids 1001, 1002… in that order; posts are kept in memory.
using System.Net;

public static class WapSite
{
    public static WebApplication Start(string[] args)
    {
        var users = args.Where((a, i) => i > 0 && args[i - 1] == "--user").Select(u => u.Split(':', 2)).ToList();
        var tokens = new Dictionary<int, string>();
        var posts = new List<(int User, string Text)>();
        var app = WebApplication.CreateBuilder(args).Build();

        int UserOf(HttpRequest request) => tokens.FirstOrDefault(t => t.Value == request.Query["gsid"], new(-1, null)).Key;
        IResult Html(string body) => Results.Content("<html><body>" + body + "</body></html>", "text/html; charset=utf-8");
        string List(int user) => (user < 0 ? "" : $"<go href=\"mblogDeal.php?st=1&amp;gsid={tokens[user]}&amp;vt=1\" method=\"post\">")
            + string.Concat(posts.Where(p => user < 0 || p.User == user).Reverse().Select(p =>
                $"<br /><a href=\"home.php?uid={1001 + p.User}&amp;vt=1\">{users[p.User][0]}</a>:{WebUtility.HtmlEncode(p.Text)}&nbsp;"));

        app.MapPost("/prog/wapsite/sso/login_submit.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (posts)
            {
                int user = users.FindIndex(u => u[0] == form["mobile"] && u[1] == form["password"]);
                if (user < 0)
                    return Html("用户名或密码错误");
                tokens[user] = Guid.NewGuid().ToString("N");
                return Html($"<go href=\"/?gsid={tokens[user]}&amp;vt=1\" />");
            }
        });
        app.MapGet("/", (HttpRequest request) =>
        {
            lock (posts)
                return Html(List(UserOf(request)));
        });
        app.MapPost("/dpool/ttt/mblogDeal.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (posts)
            {
                int user = UserOf(request);
                if (user < 0 || form["act"] != "add" || string.IsNullOrEmpty(form["content"]))
                    return Html("发布失败");
                posts.Add((user, form["content"]));
                return Html($"<a href=\"/?gsid={tokens[user]}&amp;vt=1\">发布成功!</a>" + List(user));
            }
        });
        app.Start();
        return app;
    }

    static void Main(string[] args) => Start(args).WaitForShutdown();
}
