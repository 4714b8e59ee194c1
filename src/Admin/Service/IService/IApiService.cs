/*
 * JSON GET, POST and PUT calls that admin pages and services use.
 */
namespace Admin.Service.IService
{
    public interface IApiService
    {
        Task<T?> GetAsync<T>(string url);
        Task<TRes?> PostAsync<TReq, TRes>(string url, TReq body);
        Task<bool> PutAsync<T>(string url, T body);
    }
}
