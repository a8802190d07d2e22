using Microsoft.AspNetCore.Builder;

namespace Brateria.OpenTunnel.Tests;

/// <summary>
/// Starts the stand-in gateway once, on a free port of 127.0.0.1, accepting demo/demo.
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    private readonly WebApplication _gateway = Gateway.Build(["--urls", "http://127.0.0.1:0", "--username", "demo", "--password", "demo"]);

    public string BaseUrl => _gateway.Urls.First() + "/";

    public Task InitializeAsync() => _gateway.StartAsync();

    public async Task DisposeAsync() => await _gateway.DisposeAsync();
}
