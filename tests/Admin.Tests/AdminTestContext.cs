/*
 * Base class for the Admin page tests. The Admin services get their HttpClient through an
 * in-memory test server started from the ApiStub assembly, with a TuChoi handler in front that can
 * answer chosen requests with 500. Tests seed and read data through ApiClient, which reaches the
 * same server without TuChoi, so seeding is not refused whatever ApiTuChoi says. xUnit builds a
 * new instance per test, so each test gets its own server, empty store and temporary web root.
 */
using System.Net.Http.Json;
using Admin.Service;
using API.Models;
using ApiStub;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.FileProviders;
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
        // The requests the API answers with 500, as a failing server would
        protected Func<HttpRequestMessage, bool> ApiTuChoi = _ => false;

        protected AdminTestContext()
        {
            // Loose mode answers JS calls that were not set up with default values instead of
            // throwing, and still records them; tests set up confirm where they need a real
            // answer.
            JSInterop.Mode = JSRuntimeMode.Loose;
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            // The host is never looked up: the primary handler below passes each request to the
            // in-memory server, so only the /api/ path matters.
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiUrl"] = "http://localhost/api/" })
                .Build();
            Services.AddSingleton<IConfiguration>(configuration);
            Services.AddSingleton<IWebHostEnvironment>(new WebRoot());
            // AddHttpMessageHandler places TuChoi before the primary handler. The lambda reads
            // ApiTuChoi on every request, so a test may replace the field after rendering and
            // later requests follow the new rule.
            Services.AddAdminServices(configuration)
                .ConfigurePrimaryHttpMessageHandler(() => Api.Server.CreateHandler())
                .AddHttpMessageHandler(() => new TuChoi(r => ApiTuChoi(r)));
            ApiClient = Api.CreateClient();
            // The trailing slash makes relative names resolve beneath it: "MonAn" becomes
            // /api/MonAn, whereas without the slash the api segment would be replaced.
            ApiClient.BaseAddress = new Uri("http://localhost/api/");
        }

        /// <summary>
        /// Posts the record as JSON and returns the copy the stub sends back, which carries any id
        /// the stub assigned; a non-success status such as 409 throws.
        /// </summary>
        protected async Task<T> Post<T>(string collection, T record)
        {
            var response = await ApiClient.PostAsJsonAsync(collection, record);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<T>())!;
        }

        protected async Task<(TheLoai, ThuongHieu, NhaCungCap, DongGoi)> PostDanhMuc()
        {
            return (await Post("TheLoai", new TheLoai { Id = Guid.NewGuid(), Ten = "Món chính" }),
                await Post("ThuongHieu", new ThuongHieu { Id = Guid.NewGuid(), Ten = "Bếp Việt" }),
                await Post("NhaCungCap", new NhaCungCap { Id = Guid.NewGuid(), Ten = "Chợ Lớn" }),
                await Post("DongGoi", new DongGoi { Id = Guid.NewGuid(), Ten = "Hộp giấy" }));
        }

        protected async Task<List<T>> GetList<T>(string collection) =>
            (await ApiClient.GetFromJsonAsync<List<T>>(collection))!;

        // Every stylesheet the page links is shipped in the Admin's wwwroot, so the browser gets no 404
        protected static void LinkedStylesheetsExist<T>(IRenderedComponent<T> page) where T : IComponent
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "Admin.slnx")))
            {
                root = root.Parent!;
            }
            // Links starting with http are skipped; the leading slash is trimmed so an href like
            // /css/app.css is looked up as src/Admin/wwwroot/css/app.css.
            var hrefs = page.FindAll("link[rel=stylesheet]").Select(l => l.GetAttribute("href")!).Where(h => !h.StartsWith("http")).ToList();
            Assert.NotEmpty(hrefs);
            Assert.All(hrefs, h => Assert.True(File.Exists(Path.Combine(root.FullName, "src", "Admin", "wwwroot", h.TrimStart('/'))), h));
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

    /// <summary>
    /// A request the predicate accepts gets an empty 500 response and never reaches the inner
    /// handler, so the store is left unchanged.
    /// </summary>
    internal class TuChoi(Func<HttpRequestMessage, bool> tuChoi) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            tuChoi(request) ? Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)) : base.SendAsync(request, cancellationToken);
    }

    // The web root the upload service saves into: a folder of its own per test
    internal class WebRoot : IWebHostEnvironment
    {
        public string WebRootPath { get; set; } = Directory.CreateTempSubdirectory().FullName;
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ApplicationName { get; set; } = "Admin";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = "";
        public string EnvironmentName { get; set; } = "Test";
    }
}
