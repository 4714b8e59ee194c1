/*
 * Customer management page at /quanlykhachhang. On init, LoadData fills the list through
 * DocKhachHang. BangDanhSach draws that list, and a ThemSuaKhachHang modal is rendered after it.
 * The add and edit buttons set isEdit, the customer the modal works on, and showModal. The modal
 * reports back through OnClose, which only hides it, and OnLoad, which reloads the list.
 */
using API.Models;
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Admin.Components.Pages.KhachHang
{
    [Route("/quanlykhachhang")]
    public class QuanLyKhachHang : ComponentBase
    {
        [Inject]
        private IApiService apiService { get; set; } = default!;

        private List<KhachHangDTO> khachHangList = new List<KhachHangDTO>();
        private KhachHangDTO khach = new KhachHangDTO();
        private bool showModal = false;
        private bool isEdit = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            BangDanhSach.Render(builder, 0, this, "Quản lý Khách hàng", "➕ Thêm khách hàng", Them,
                new[] { "Họ tên", "Số điện thoại", "Email", "Ngày sinh", "Trạng thái", "Ghi chú" }, khachHangList,
                row => new object?[] { row.Ho + " " + row.Ten, row.Sdt, row.Gmail, row.NgaySinh.ToString("dd/MM/yyyy"),
                    row.TrangThai ? "Hoạt động" : "Ngừng hoạt động", row.GhiChu }, Sua);
            builder.OpenComponent<ThemSuaKhachHang>(30);
            builder.AddComponentParameter(31, "showModal", showModal);
            builder.AddComponentParameter(32, "isEdit", isEdit);
            builder.AddComponentParameter(33, "khach", khach);
            builder.AddComponentParameter(34, "OnClose", EventCallback.Factory.Create(this, () => showModal = false));
            builder.AddComponentParameter(35, "OnLoad", EventCallback.Factory.Create(this, LoadData));
            builder.CloseComponent();
        }

        void Them()
        {
            isEdit = false;
            // Adding starts from a fresh DTO, so fields left over from an earlier edit do not
            // carry into the form.
            khach = new KhachHangDTO();
            showModal = true;
        }

        void Sua(KhachHangDTO row)
        {
            isEdit = true;
            // khach is the row object itself, not a copy. Any change the modal makes to it is a
            // change to the listed item.
            khach = row;
            showModal = true;
        }

        async Task LoadData()
        {
            khachHangList = await DocKhachHang(apiService);
        }

        // Khách hàng kèm thông tin người dùng của họ
        public static async Task<List<KhachHangDTO>> DocKhachHang(IApiService apiService)
        {
            // Two separate GETs are joined in memory. A null body from either call becomes an
            // empty list.
            var khachHangs = await apiService.GetAsync<List<API.Models.KhachHang>>("KhachHang") ?? new();
            var nguoiDungs = await apiService.GetAsync<List<NguoiDung>>("NguoiDung") ?? new();
            return khachHangs.Select(kh =>
            {
                // A customer with no matching user still gets a row. Its name, phone, email and
                // birth date come from a blank NguoiDung.
                var nd = nguoiDungs.FirstOrDefault(x => x.Id == kh.NguoiDungId) ?? new NguoiDung();
                return new KhachHangDTO
                {
                    Id = kh.Id, NguoiDungId = kh.NguoiDungId, Ho = nd.Ho, Ten = nd.Ten, Sdt = nd.Sdt, Gmail = nd.Gmail,
                    NgaySinh = nd.NgaySinh, TrangThai = kh.TrangThai, GhiChu = kh.GhiChu
                };
            }).ToList();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }
    }
}
