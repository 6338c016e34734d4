namespace CustomForms.Tests;

public class HostTests(Host host) : IClassFixture<Host>
{
    [Fact]
    public async Task StartServesStorefrontAndAdminWithPluginInstalled()
    {
        Assert.Equal(System.Net.HttpStatusCode.OK, (await host.Browser().GetAsync("/")).StatusCode);
        var admin = await host.SignInAsync();
        var plugins = await admin.GetStringAsync("/Admin/Plugins");
        Assert.Contains("MelveVo.CustomForms", plugins);
    }
}
