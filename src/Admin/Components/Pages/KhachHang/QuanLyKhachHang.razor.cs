using API.Models;
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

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
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Quản lý Khách hàng")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.AddMarkupContent(5, "<div class=\"header\"><h1>Quản lý Khách hàng</h1></div>");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-success");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Them));
            builder.AddContent(9, "➕ Thêm khách hàng");
            builder.CloseElement();

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "data-table");
            builder.AddMarkupContent(12, "<thead><tr><th>STT</th><th>Họ tên</th><th>Số điện thoại</th><th>Email</th><th>Ngày sinh</th><th>Trạng thái</th><th>Ghi chú</th><th>Thao tác</th></tr></thead>");
            builder.OpenElement(13, "tbody");
            for (int i = 0; i < khachHangList.Count; i++)
            {
                var row = khachHangList[i];
                builder.OpenElement(14, "tr");
                foreach (var cell in new object?[] { i + 1, row.Ho + " " + row.Ten, row.Sdt, row.Gmail, row.NgaySinh.ToString("dd/MM/yyyy"),
                    row.TrangThai ? "Hoạt động" : "Ngừng hoạt động", row.GhiChu })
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
            khach = new KhachHangDTO();
            showModal = true;
        }

        void Sua(KhachHangDTO row)
        {
            isEdit = true;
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
            var khachHangs = await apiService.GetAsync<List<API.Models.KhachHang>>("KhachHang") ?? new();
            var nguoiDungs = await apiService.GetAsync<List<NguoiDung>>("NguoiDung") ?? new();
            return khachHangs.Select(kh =>
            {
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
