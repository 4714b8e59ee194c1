using System.Net.Http.Json;
using Admin.Service;
using ApiStub;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Admin.Tests
{
    // bUnit context whose services are registered as Program.cs registers them,
    // talking to a fresh in-process API stand-in
    public abstract class AdminTestContext : BunitContext
    {
        protected readonly WebApplicationFactory<Store> Api = new();
        protected readonly HttpClient ApiClient;

        protected AdminTestContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiUrl"] = "http://localhost/api/" })
                .Build();
            Services.AddAdminServices(configuration)
                .ConfigurePrimaryHttpMessageHandler(() => Api.Server.CreateHandler());
            ApiClient = Api.CreateClient();
            ApiClient.BaseAddress = new Uri("http://localhost/api/");
        }

        protected async Task<T> Post<T>(string collection, T record)
        {
            var response = await ApiClient.PostAsJsonAsync(collection, record);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<T>())!;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Api.Dispose();
            }
        }
    }
}
