/*
 * Position management page at /quanlychucvu. It lists ChucVu records from the API in a
 * BangDanhSach table and drives a ThemChucVu modal. Rather than passing an object, it gives the
 * modal a mode string plus the id, name and description as separate values.
 */
using API.Models;
using Admin.Components.Pages.QuanLyNhanVien;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Admin.Components.Pages.QuanLyChucVu
{
    [Route("/quanlychucvu")]
    public class QuanLyChucVu : ComponentBase
    {
        [Inject]
        private IApiService apiService { get; set; } = default!;

        private List<ChucVu> chucVuList = new List<ChucVu>();
        private bool showModal = false;
        /// <summary>
        /// Sent to the modal as its type parameter. Them sets "add", and EditItem sets "sua".
        /// </summary>
        private string currentAction = "add";
        string itemname = "";
        string itemmota = "";
        Guid id;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            BangDanhSach.Render(builder, 0, this, "Quản lý Chức vụ", "➕ Thêm", Them,
                new[] { "Tên chức vụ", "Mô tả" }, chucVuList, row => new object?[] { row.Ten, row.Mota }, EditItem);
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
            // Guid.Empty marks an add, since no record is being edited.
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

        /// <summary>
        /// Hides the modal and clears name and description. It leaves id and currentAction as they
        /// were, and the next Them or EditItem sets them again.
        /// </summary>
        void Close()
        {
            showModal = false;
            itemname = "";
            itemmota = "";
        }

        async Task LoadData()
        {
            // A null body leaves an empty list rather than null, so the table still renders.
            chucVuList = await apiService.GetAsync<List<ChucVu>>("ChucVu") ?? new List<ChucVu>();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }
    }
}
