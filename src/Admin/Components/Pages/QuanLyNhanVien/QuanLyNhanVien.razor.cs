using API.Models;
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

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
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Quản lý Nhân viên")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.AddMarkupContent(5, "<div class=\"header\"><h1>Quản lý Nhân viên</h1></div>");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-success");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Them));
            builder.AddContent(9, "➕ Thêm nhân viên");
            builder.CloseElement();

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "data-table");
            builder.AddMarkupContent(12, "<thead><tr><th>STT</th><th>Họ tên</th><th>Số điện thoại</th><th>Email</th><th>Ngày sinh</th><th>Chức vụ</th><th>Trạng thái</th><th>Thao tác</th></tr></thead>");
            builder.OpenElement(13, "tbody");
            for (int i = 0; i < nhanVienList.Count; i++)
            {
                var row = nhanVienList[i];
                builder.OpenElement(14, "tr");
                foreach (var cell in new object?[] { i + 1, row.Ho + " " + row.Ten, row.Sdt, row.Gmail, row.NgaySinh.ToString("dd/MM/yyyy"),
                    chucVuList.FirstOrDefault(x => x.Id == row.ChucVuId)?.Ten, row.TrangThai ? "Hoạt động" : "Ngừng hoạt động" })
                {
                    builder.OpenElement(15, "td");
                    builder.AddContent(16, cell);
                    builder.CloseElement();
                }
                builder.OpenElement(17, "td");
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "btn btn-warning btn-sm");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sua(row)));
                builder.AddContent(21, "✏\uFE0F Sửa");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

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
            nv = row;
            showModal = true;
        }

        // Nhân viên kèm thông tin người dùng và chức vụ của họ
        async Task LoadData()
        {
            var nhanViens = await apiService.GetAsync<List<NhanVien>>("NhanVien") ?? new();
            var nguoiDungs = await apiService.GetAsync<List<NguoiDung>>("NguoiDung") ?? new();
            chucVuList = await apiService.GetAsync<List<ChucVu>>("ChucVu") ?? new();
            nhanVienList = nhanViens.Select(x =>
            {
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
