/*
 * Acts as a small browser for the tests. Each Site keeps one HttpClient with a cookie container
 * and follows redirects, and every response replaces Html, Address, Status and ContentType, so
 * each Click or PostBack works on the page last received. PostBack rebuilds the form from that
 * page as CurrentValues reads it, applies overrides whose keys may be just the end of a WebForms
 * UniqueID, sets __EVENTTARGET and posts to the form's action. Db runs parameterised SQL against
 * the test database on a new connection per call, binding the arguments in order to @p0, @p1 and
 * so on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySqlConnector;

// Shared test helpers: a browser-like client for the running site, and direct database access.
public class Site
{
    /// <summary>
    /// The SITE_URL environment variable overrides the local default address.
    /// </summary>
    public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
    // web/ folder of this checkout (tests.dll lives in tests/bin/Debug/).
    public static readonly string WebDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../web"));

    /// <summary>
    /// One client serves all of this Site's requests, so the session cookie set at sign-in is sent
    /// with every later page.
    /// </summary>
    readonly HttpClient client;
    public string Html { get; private set; } = "";
    /// <summary>
    /// Address starts at the site root, so relative paths given to Get resolve against it before
    /// any page is loaded.
    /// </summary>
    public Uri Address { get; private set; } = new Uri(Url + "/");
    public HttpStatusCode Status { get; private set; }
    public string ContentType { get; private set; } = "";

    public Site()
    {
        var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
        // The three-minute timeout leaves room for slow pages.
        client = new HttpClient(handler) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(3) };
    }

    /// <summary>Signs in at /admin; returns the page reached (the Dashboard on success).</summary>
    public string SignIn(string email = "admin@example.com", string password = "admin")
    {
        // The sign-in page is loaded first so Click can find btnSignIn and post that page's hidden
        // fields.
        Get("/admin");
        return Click("btnSignIn", new Dictionary<string, string> { ["txtEmail"] = email, ["txtPassword"] = password });
    }

    /// <summary>
    /// The path resolves against the current Address: "/x" goes to the site root, and a path
    /// without a leading slash goes to the current folder.
    /// </summary>
    public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, new Uri(Address, path)));

    /// <summary>Clicks a submit button (name or the end of its name) of the last page.</summary>
    public string Click(string button, Dictionary<string, string> fields = null, Dictionary<string, (string fileName, byte[] data)> files = null)
    {
        // Only inputs of type submit or image count. The first one whose name equals button or
        // ends with "$" + button is used, so "btnSave" finds "ctl00$MainContent$btnSave".
        var m = Tags("input").FirstOrDefault(t => Is(Attr(t, "type"), "submit", "image") && Matches(Attr(t, "name"), button));
        if (m == null) throw new Exception("No button " + button + " on " + Address);
        if (Attr(m, "data-dismiss") != null) throw new Exception("Bootstrap keeps " + button + " from posting back (data-dismiss)");
        // The button's own name and value are posted, because that pair is how WebForms tells
        // which button was clicked. __EVENTTARGET stays empty.
        var f = new Dictionary<string, string>(fields ?? new Dictionary<string, string>()) { [Attr(m, "name")] = Attr(m, "value") ?? "" };
        return PostBack("", f, files);
    }

    /// <summary>Posts the last page's form back as a browser would. eventTarget: the control raising the event
    /// (full UniqueID or its end, e.g. "lnkEdit"), or "" for none. fields override current values; a key may be the
    /// end of a field's name; a null value drops the field; "a\nb" posts two values. files: field → (file name, bytes).</summary>
    public string PostBack(string eventTarget, Dictionary<string, string> fields = null, Dictionary<string, (string fileName, byte[] data)> files = null)
    {
        var form = CurrentValues();
        // These are the candidate names for resolving short keys: the names with current values
        // plus every named input, select and textarea, including disabled or unchecked ones. This
        // lets an override switch on a box that is not being posted at the moment.
        var names = form.Select(p => p.Key).Concat(Tags("input").Concat(Tags("select")).Concat(Tags("textarea")).Select(t => Attr(t, "name"))).Where(n => n != null).Distinct().ToList();
        // The event target may be a control that appears only in a __doPostBack call, such as a
        // link, so those names are searched too. An unmatched target is posted as given.
        var target = string.IsNullOrEmpty(eventTarget) ? "" : Resolve(eventTarget, names.Concat(PostBackTargets()).ToList());
        // __EVENTTARGET goes through the same loop as the caller's fields and replaces any value
        // the page already holds.
        var all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>()) { ["__EVENTTARGET"] = target };
        foreach (var kv in all)
        {
            var name = Resolve(kv.Key, names);
            // Every existing value under the resolved name is removed first. A null value then
            // leaves the field out, and "X\nY" adds two entries, as a multi-select would.
            form.RemoveAll(p => p.Key == name);
            if (kv.Value != null) form.AddRange(kv.Value.Split('\n').Select(v => new KeyValuePair<string, string>(name, v)));
        }
        var action = Regex.Match(Html, "<form[^>]*\\saction=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        // Without an action attribute the post goes back to the current address. The action is
        // HTML-decoded because attribute text can carry entities such as &amp;.
        var uri = new Uri(Address, action.Success ? WebUtility.HtmlDecode(action.Groups[1].Value) : Address.ToString());
        HttpContent content;
        if (files != null && files.Count > 0)
        {
            var mp = new MultipartFormDataContent();
            foreach (var p in form) mp.Add(new StringContent(p.Value), p.Key);
            foreach (var f in files)
                mp.Add(new ByteArrayContent(f.Value.data), Resolve(f.Key, names), f.Value.fileName);
            content = mp;
        }
        else // FormUrlEncodedContent fails on Mono for values over 65519 chars (large view states)
            content = new StringContent(string.Join("&", form.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value))),
                System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
        return Send(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content });
    }

    string Send(HttpRequestMessage request)
    {
        // The async calls are blocked on, so each method returns only after the page state has
        // been replaced.
        var response = client.SendAsync(request).Result;
        Status = response.StatusCode;
        ContentType = response.Content.Headers.ContentType?.MediaType ?? "";
        // Because redirects are followed, the response's RequestMessage is the last request, so
        // Address records the page the client finally reached.
        Address = response.RequestMessage.RequestUri;
        Html = response.Content.ReadAsStringAsync().Result;
        return Html;
    }

    // Current values of the form fields as a browser would send them (no buttons, no unchecked boxes, no disabled).
    List<KeyValuePair<string, string>> CurrentValues()
    {
        var list = new List<KeyValuePair<string, string>>();
        void Add(string n, string v) { if (n != null) list.Add(new KeyValuePair<string, string>(n, v ?? "")); }
        foreach (var t in Tags("input"))
        {
            // An input without a type is treated as text, as browsers do.
            var type = (Attr(t, "type") ?? "text").ToLower();
            if (Is(type, "submit", "button", "image", "file", "reset") || Flag(t, "disabled")) continue;
            // Unchecked boxes and radios send nothing.
            if (Is(type, "checkbox", "radio") && !Flag(t, "checked")) continue;
            // A checked box or radio without a value attribute posts "on", the browser default.
            Add(Attr(t, "name"), Attr(t, "value") ?? (Is(type, "checkbox", "radio") ? "on" : ""));
        }
        foreach (Match s in Regex.Matches(Html, "(<select\\b[^>]*>)(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            if (Flag(s.Groups[1].Value, "disabled")) continue;
            var options = Regex.Matches(s.Groups[2].Value, "<option\\b[^>]*>([^<]*)", RegexOptions.IgnoreCase).Cast<Match>().ToList();
            var chosen = options.Where(o => Flag(o.Value, "selected")).ToList();
            // A single select with no option marked selected posts its first option, as a browser
            // would. A multiple select with none selected posts nothing.
            if (chosen.Count == 0 && options.Count > 0 && !Flag(s.Groups[1].Value, "multiple")) chosen.Add(options[0]);
            // Each option posts its value attribute, or its decoded and trimmed text when the
            // attribute is missing.
            foreach (var o in chosen) Add(Attr(s.Groups[1].Value, "name"), Attr(o.Value, "value") ?? WebUtility.HtmlDecode(o.Groups[1].Value.Trim()));
        }
        foreach (Match a in Regex.Matches(Html, "(<textarea\\b[^>]*>)(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            if (!Flag(a.Groups[1].Value, "disabled")) Add(Attr(a.Groups[1].Value, "name"), WebUtility.HtmlDecode(a.Groups[2].Value.TrimStart('\r', '\n')));
        return list;
    }

    /// <summary>
    /// This takes the first argument of each __doPostBack call, whether it opens with ', &amp;#39;,
    /// &amp;#039; or \'. The capture stops at the next quote, ampersand or backslash.
    /// </summary>
    IEnumerable<string> PostBackTargets() =>
        Regex.Matches(Html, "__doPostBack\\((?:'|&#39;|&#039;|\\\\')([^'&\\\\]+)").Cast<Match>().Select(m => m.Groups[1].Value);

    /// <summary>
    /// An exact name wins. Otherwise the first name ending in "$" + key is used, and if none
    /// matches, the key is returned unchanged so the field is posted under the given name.
    /// </summary>
    static string Resolve(string key, List<string> names) =>
        names.Contains(key) ? key : names.FirstOrDefault(n => Matches(n, key)) ?? key;

    static bool Matches(string name, string key) => name != null && (name == key || name.EndsWith("$" + key));

    /// <summary>
    /// Only value is lowercased, so every option passed in must already be lowercase.
    /// </summary>
    static bool Is(string value, params string[] options) => value != null && options.Contains(value.ToLower());

    /// <summary>
    /// Only opening tags are returned, which is all Attr and Flag need.
    /// </summary>
    IEnumerable<string> Tags(string tag) =>
        Regex.Matches(Html, "<" + tag + "\\b[^>]*>", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Value);

    static string Attr(string tag, string name)
    {
        // Double-quoted, single-quoted and bare values are all accepted. The leading \s stops
        // "name" from matching inside "data-name". A missing attribute gives null.
        var m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
    }

    static bool Flag(string tag, string name) =>
        Regex.IsMatch(Regex.Replace(tag, "=\\s*(\"[^\"]*\"|'[^']*')", "="), "\\s" + name + "(\\s|=|/|>)", RegexOptions.IgnoreCase);
}

public static class Db
{
    /// <summary>
    /// The DB_CONNECTION environment variable overrides the local default.
    /// </summary>
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("DB_CONNECTION")
        ?? "Server=127.0.0.1;Port=3307;Database=pal;User ID=pal;Password=pal;";

    /// <summary>First column of the first row (null when none); args bind to @p0, @p1, ...</summary>
    public static object Scalar(string sql, params object[] args) => Run(sql, args, c => c.ExecuteScalar());

    /// <summary>Runs a statement; returns the rows affected.</summary>
    public static int Exec(string sql, params object[] args) => (int)Run(sql, args, c => c.ExecuteNonQuery());

    static object Run(string sql, object[] args, Func<MySqlCommand, object> action)
    {
        using (var con = new MySqlConnection(ConnectionString))
        using (var cmd = new MySqlCommand(sql, con))
        {
            con.Open();
            // Arguments bind by position: args[0] is @p0, args[1] is @p1.
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
            var result = action(cmd);
            // DBNull becomes null, so a NULL column and a missing row both reach callers as null.
            return result is DBNull ? null : result;
        }
    }
}
