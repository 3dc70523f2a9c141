using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

// Drives the running site (start.sh) as a browser does: keeps the session cookie, posts the form
// back with its hidden state, and reads the answer; also reads and resets the database.
public class Browser
{
    public const string Prefix = "ctl00$ContentPlaceHolder1$";
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    public string Html = "";

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "start.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    public string Get(string url) => Html = http.GetStringAsync(url).Result;

    // Posts the last page's inputs (ticked checkboxes only), with 'set' changed, to url.
    public string Post(string url, params (string Name, string Value)[] set)
    {
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input\\b[^>]*>"))
        {
            string name = Attr(m.Value, "name"), type = Attr(m.Value, "type");
            if (name != null && type != "button" && type != "submit" && (type != "checkbox" || m.Value.Contains("checked")))
                form[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? "");
        }
        foreach (var (name, value) in set) form[name] = value;
        return Html = http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    // Clicks a button of the Result Print page, with its controls (named without the prefix) changed.
    public string Click(string button, params (string Name, string Value)[] set)
    {
        var all = new List<(string, string)> { ("__EVENTTARGET", Prefix + button) };
        foreach (var (name, value) in set) all.Add((Prefix + name, value));
        return Post("LR/ResultPrintHome.aspx", all.ToArray());
    }

    public void SignIn(string hoCode)
    {
        Get("Login.aspx");
        Post("Login.aspx", ("txtUserCode", "U1"), ("txtUserName", "Lab User"), ("txtHoCode", hoCode), ("btnLogin", "Sign in"));
    }

    public string CallPatient(string ptId, string billSlno)
    {
        var body = new StringContent("{\"Ptid\":\"" + ptId + "\",\"Billslno\":\"" + billSlno + "\"}", Encoding.UTF8, "application/json");
        return http.PostAsync("LR/ResultPrintHome.aspx/CallPatient", body).Result.Content.ReadAsStringAsync().Result;
    }

    // The report window that the last answer's PrintPreview or SentEmail script opens.
    public string Preview()
    {
        Match m = Regex.Match(Html, "PrintPreview\\('([^'#]+)");
        if (!m.Success) m = Regex.Match(Html, "SentEmail\\('([^']+)");
        Assert.True(m.Success, "no report window was opened");
        return http.GetStringAsync(m.Value.StartsWith("Sent") ? "LR/ResultPrintPreview.aspx?Page=Email&PtNo=" + m.Groups[1].Value : "LR/" + m.Groups[1].Value).Result;
    }

    static string Attr(string tag, string name)
    {
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    public static object Scalar(string sql)
    {
        using var con = new NpgsqlConnection("Host=127.0.0.1;Database=labresult;Username=labuser;Password=labuser");
        con.Open();
        return new NpgsqlCommand(sql, con).ExecuteScalar();
    }

    // Puts the database back to the sample data.
    public static void ResetDatabase()
    {
        Scalar("DROP SCHEMA public CASCADE; CREATE SCHEMA public;"
            + File.ReadAllText(Path.Combine(Root, "db/schema.sql")) + File.ReadAllText(Path.Combine(Root, "stubs/sample-data.sql")));
    }
}
