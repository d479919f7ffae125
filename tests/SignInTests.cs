using Xunit;

public class SignInTests
{
    [Fact]
    public void AdminSignsInToDashboardWithFullMenu()
    {
        var site = new Site();
        var html = site.SignIn();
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
        Assert.Equal("/admin", site.Address.AbsolutePath);
        Assert.Contains("Sign in", site.Html);
    }
}
