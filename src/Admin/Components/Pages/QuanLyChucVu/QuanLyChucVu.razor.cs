using API.Models;
using Admin.Components.Pages.QuanLyNhanVien;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components.Pages.QuanLyChucVu
{
    [Route("/quanlychucvu")]
    public class QuanLyChucVu : ComponentBase
    {
        [Inject]
        private IApiService apiService { get; set; } = default!;

        private List<ChucVu> chucVuList = new List<ChucVu>();
        private bool showModal = false;
        private string currentAction = "add";
        string itemname = "";
        string itemmota = "";
        Guid id;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Quản lý Chức vụ")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.AddMarkupContent(5, "<div class=\"header\"><h1>Quản lý Chức vụ</h1></div>");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-success");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Them));
            builder.AddContent(9, "➕ Thêm");
            builder.CloseElement();

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "data-table");
            builder.AddMarkupContent(12, "<thead><tr><th>STT</th><th>Tên chức vụ</th><th>Mô tả</th><th>Thao tác</th></tr></thead>");
            builder.OpenElement(13, "tbody");
            for (int i = 0; i < chucVuList.Count; i++)
            {
                var row = chucVuList[i];
                builder.OpenElement(14, "tr");
                builder.OpenElement(15, "td");
                builder.AddContent(16, i + 1);
                builder.CloseElement();
                builder.OpenElement(17, "td");
                builder.AddContent(18, row.Ten);
                builder.CloseElement();
                builder.OpenElement(19, "td");
                builder.AddContent(20, row.Mota);
                builder.CloseElement();
                builder.OpenElement(21, "td");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "btn btn-warning btn-sm");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditItem(row)));
                builder.AddContent(25, "✏\uFE0F Sửa");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<ThemChucVu>(30);
            builder.AddComponentParameter(31, "showModal", showModal);
            builder.AddComponentParameter(32, "type", currentAction);
            builder.AddComponentParameter(33, "itemTen", itemname);
            builder.AddComponentParameter(34, "itemMota", itemmota);
            builder.AddComponentParameter(35, "id", id);
            builder.AddComponentParameter(36, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(37, "OnLoad", EventCallback.Factory.Create(this, LoadData));
            builder.CloseComponent();
        }

        void Them()
        {
            currentAction = "add";
            id = Guid.Empty;
            itemname = "";
            itemmota = "";
            showModal = true;
        }

        void EditItem(ChucVu chucVu)
        {
            currentAction = "sua";
            id = chucVu.Id;
            itemname = chucVu.Ten;
            itemmota = chucVu.Mota;
            showModal = true;
        }

        void Close()
        {
            showModal = false;
            itemname = "";
            itemmota = "";
        }

        async Task LoadData()
        {
            chucVuList = await apiService.GetAsync<List<ChucVu>>("ChucVu") ?? new List<ChucVu>();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }
    }
}
