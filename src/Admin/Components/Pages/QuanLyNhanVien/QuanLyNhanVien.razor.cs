/*
 * Staff management page at /quanlynhanvien. On init, LoadData reads staff, users and positions
 * from the API and joins them in memory. BangDanhSach draws the result, and a ThemSuaNhanVien
 * modal is rendered after it. Them gives the modal a fresh NhanVienDTO, and Sua gives it the
 * clicked row itself. OnClose hides the modal, and OnLoad reloads every list.
 */
using API.Models;
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    [Route("/quanlynhanvien")]
    public class QuanLyNhanVien : ComponentBase
    {
        [Inject]
        private IApiService apiService { get; set; } = default!;

        private List<NhanVienDTO> nhanVienList = new List<NhanVienDTO>();
        private List<ChucVu> chucVuList = new List<ChucVu>();
        private NhanVienDTO nv = new NhanVienDTO();
        private bool showModal = false;
        private bool isEdit = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            BangDanhSach.Render(builder, 0, this, "Quản lý Nhân viên", "➕ Thêm nhân viên", Them,
                new[] { "Họ tên", "Số điện thoại", "Email", "Ngày sinh", "Chức vụ", "Trạng thái" }, nhanVienList,
                row => new object?[] { row.Ho + " " + row.Ten, row.Sdt, row.Gmail, row.NgaySinh.ToString("dd/MM/yyyy"),
                    chucVuList.FirstOrDefault(x => x.Id == row.ChucVuId)?.Ten, row.TrangThai ? "Hoạt động" : "Ngừng hoạt động" }, Sua);
            builder.OpenComponent<ThemSuaNhanVien>(30);
            builder.AddComponentParameter(31, "showModal", showModal);
            builder.AddComponentParameter(32, "isEdit", isEdit);
            builder.AddComponentParameter(33, "nv", nv);
            builder.AddComponentParameter(34, "OnClose", EventCallback.Factory.Create(this, () => showModal = false));
            builder.AddComponentParameter(35, "OnLoad", EventCallback.Factory.Create(this, LoadData));
            builder.CloseComponent();
        }

        void Them()
        {
            isEdit = false;
            nv = new NhanVienDTO();
            showModal = true;
        }

        void Sua(NhanVienDTO row)
        {
            isEdit = true;
            // nv is the row object itself, so changes the modal makes to it show in that row.
            nv = row;
            showModal = true;
        }

        // Nhân viên kèm thông tin người dùng và chức vụ của họ
        async Task LoadData()
        {
            var nhanViens = await apiService.GetAsync<List<NhanVien>>("NhanVien") ?? new();
            var nguoiDungs = await apiService.GetAsync<List<NguoiDung>>("NguoiDung") ?? new();
            // Kept in a field, not a local, because the table's position column reads it on every
            // render.
            chucVuList = await apiService.GetAsync<List<ChucVu>>("ChucVu") ?? new();
            nhanVienList = nhanViens.Select(x =>
            {
                // Staff with no matching user still get a row, built from a blank NguoiDung.
                var nd = nguoiDungs.FirstOrDefault(n => n.Id == x.NguoiDungId) ?? new NguoiDung();
                return new NhanVienDTO
                {
                    Id = x.Id, NguoiDungId = x.NguoiDungId, ChucVuId = x.ChucVuId, Ho = nd.Ho, Ten = nd.Ten, Sdt = nd.Sdt,
                    Gmail = nd.Gmail, NgaySinh = nd.NgaySinh, TrangThai = x.TrangThai
                };
            }).ToList();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }
    }
}
