/*
 * Computes the next free dish id from the dishes the API returns.
 */
using Admin.Service.IService;
using API.Models;

namespace Admin.Service
{
    public class MonAnService : IMonAnService
    {
        private readonly IApiService _apiService;

        public MonAnService(IApiService apiService)
        {
            _apiService = apiService;
        }

        // Id chưa món ăn nào dùng: MA001, MA002, ...
        public async Task<string> GetIdMonAn()
        {
            var monAns = await _apiService.GetAsync<List<MonAn>>("MonAn") ?? new();
            var ids = monAns.Select(m => m.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The search starts at count plus one and steps up past taken ids, ignoring case. With
            // MA001 and MA003 there are two dishes, so MA003 is tried, found taken, and MA004 is
            // returned.
            var so = monAns.Count + 1;
            while (ids.Contains($"MA{so:D3}"))
            {
                so++;
            }
            return $"MA{so:D3}";
        }
    }
}
