/*
 * Reads dish details from the API and adds display names. GetAll makes three GET calls and maps
 * each detail to a DTO with AutoMapper. It then looks up the dish name by MonAnId and the category
 * name by TheLoaiId. GetChiTiet reuses GetAll and filters the result in memory, so it still
 * fetches every detail.
 */
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using AutoMapper;

namespace Admin.Service
{
    public class ChiTietMonAnService : IChiTietMonAnService
    {
        private readonly IApiService _apiService;
        private readonly IMapper _mapper;

        public ChiTietMonAnService(IApiService apiService, IMapper mapper)
        {
            _apiService = apiService;
            _mapper = mapper;
        }

        public async Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId)
        {
            var all = await GetAll();
            // The dish id match is exact and case-sensitive.
            return all.Where(x => x.MonAnId == monAnId).ToList();
        }

        // Chi tiết kèm ảnh, tên món ăn và tên thể loại
        public async Task<List<ChiTietMonAnDTO>> GetAll()
        {
            var chiTiets = await _apiService.GetAsync<List<ChiTietMonAn>>("ChiTietMonAn") ?? new();
            var monAns = await _apiService.GetAsync<List<MonAn>>("MonAn") ?? new();
            var theLoais = await _apiService.GetAsync<List<TheLoai>>("TheLoai") ?? new();
            return chiTiets.Select(ct =>
            {
                var dto = _mapper.Map<ChiTietMonAnDTO>(ct);
                // A detail whose dish or category is not found keeps a null Ten or TheLoai.
                dto.Ten = monAns.FirstOrDefault(m => m.Id == ct.MonAnId)?.Ten;
                dto.TheLoai = theLoais.FirstOrDefault(t => t.Id == ct.TheLoaiId)?.Ten;
                return dto;
            }).ToList();
        }
    }
}
