/*
 * Registers the admin app's services in one extension method that Program.cs calls.
 */
using Admin.Service.IService;
using API.HeThong;

namespace Admin.Service
{
    public static class DangKyDichVu
    {
        // Các dịch vụ của trang quản trị; ApiUrl là địa chỉ của REST API
        public static IHttpClientBuilder AddAdminServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddAutoMapper(cfg => cfg.AddProfile<MappingProfile>());
            services.AddScoped<XulyId>();
            services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
            services.AddScoped<IMonAnService, MonAnService>();
            services.AddScoped<IUploadService, UploadService>();
            // ApiService is a typed HttpClient, so its client's BaseAddress comes from the ApiUrl
            // setting. If the setting is missing, new Uri throws when the client is configured.
            return services.AddHttpClient<IApiService, ApiService>(client =>
                client.BaseAddress = new Uri(configuration["ApiUrl"]!));
        }
    }
}
