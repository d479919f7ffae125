/*
 * Checks sign-in through Site: the default administrator reaches the dashboard with every top
 * menu, a wrong password is refused, a request without a session is sent to the sign-in page, and
 * an installation user without setup rights sees only the modules listed on their own row.
 */
using System;
using Xunit;

public class SignInTests
{
    [Fact]
    public void AdminSignsInToDashboardWithFullMenu()
    {
        var site = new Site();
        var html = site.SignIn();
        // Address is the URL of the last request after redirects, so it shows where sign-in
        // landed.
        Assert.EndsWith("/Admin.aspx", site.Address.AbsolutePath);
        Assert.Contains("<h1>Dashboard</h1>", html);
        foreach (var item in new[] { "Dashboard</a>", "Pages</a>", "Modules <span", "Support</a>", "Setup <span" })
            Assert.Contains(item, html);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var site = new Site();
        var html = site.SignIn("admin@example.com", "wrong");
        Assert.Contains("Invalid e-mail or password", html);
        Assert.DoesNotContain("Dashboard", html);
    }

    [Fact]
    public void AdminPageWithoutSessionGoesToSignIn()
    {
        var site = new Site();
        site.Get("/Admin.aspx");
        // A fresh Site has no session cookie, so the admin page redirects to /admin.
        Assert.Equal("/admin", site.Address.AbsolutePath);
        Assert.Contains("Sign in", site.Html);
    }

    [Fact]
    public void InstallationUserWithoutSetupSeesOnlyTheirModules()
    {
        string email = "m" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
        // The password column holds encryptValue's output for "pw", which lets the site's sign-in
        // match it. userType, isSetup and modules are stored as given, and the assertions below
        // show the resulting menu.
        Db.Exec("INSERT INTO pal_User (name, email, password, userType, customerCode, isActive, isSetup, modules) VALUES ('Mo', @p0, @p1, 7, 'DEMO-1', 1, 0, '2')",
            email, new framework_library.encryption("PASSWORD_KEY_PLACEHOLDER").encryptValue("pw"));
        var html = new Site().SignIn(email, "pw");
        Assert.Contains("<a href=\"Admin_Content.aspx\">", html);
        Assert.DoesNotContain("Admin_Campaigns.aspx", html);
        Assert.DoesNotContain("Setup <span", html);
    }
}
