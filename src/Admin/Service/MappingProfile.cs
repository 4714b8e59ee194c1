/*
 * AutoMapper maps for the admin app. The detail-to-DTO map ignores the Anhs alias and fills
 * DanhSachAnh from the source's images, since both DTO properties share one list.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;

namespace Admin.Service
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<NguoiDung, NguoiDung>();
            CreateMap<KhachHangDTO, KhachHang>();
            CreateMap<NhanVienDTO, NhanVien>();
            CreateMap<ChiTietMonAnDTO, ChiTietMonAn>();
            CreateMap<ChiTietMonAn, ChiTietMonAnDTO>()
                .ForMember(d => d.Anhs, o => o.Ignore())
                .ForMember(d => d.DanhSachAnh, o => o.MapFrom(s => s.Anhs));
        }
    }
}
