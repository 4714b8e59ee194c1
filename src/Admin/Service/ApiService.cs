/*
 * HttpClient wrapper for JSON calls to the REST API. GetAsync returns the deserialized body.
 * PostAsync returns the body only on a success status, and default otherwise. PutAsync reports
 * only whether the status was a success.
 */
using System.Net.Http.Json;
using Admin.Service.IService;

namespace Admin.Service
{
    public class ApiService : IApiService
    {
        private readonly HttpClient _http;

        public ApiService(HttpClient http)
        {
            _http = http;
        }

        public Task<T?> GetAsync<T>(string url) => _http.GetFromJsonAsync<T>(url);

        public async Task<TRes?> PostAsync<TReq, TRes>(string url, TReq body)
        {
            var response = await _http.PostAsJsonAsync(url, body);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<TRes>() : default;
        }

        public async Task<bool> PutAsync<T>(string url, T body)
        {
            var response = await _http.PutAsJsonAsync(url, body);
            return response.IsSuccessStatusCode;
        }
    }
}
