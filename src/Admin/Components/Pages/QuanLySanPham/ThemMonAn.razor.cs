/*
 * A page at /them-mon-an that collects a MonAn (Ten, HanSuDung, Mota) along with a list of
 * ChiTietMonAnDTO rows, and saves them through the API in two stages. When it starts, it fetches a
 * proposed Id from monAnService; typing in the name field then replaces that Id with a slug built
 * from the name. Detail rows are handled by the child ThemChiTietMonAn, which receives
 * model.DanhSachChiTiet and the current Id. On a valid submit the dish is posted first and each
 * detail is then posted with the dish Id the API returned. When everything succeeds, the page
 * navigates to the product list and resets the form.
 */
using API.HeThong;
using API.Models;
using API.Models.DTO;
using Admin.Components.Layout;
using Admin.Service.IService;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Layout(typeof(MainLayout))]
    [Route("/them-mon-an")]
    public class ThemMonAn : ComponentBase
    {
        
        #region Service
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private XulyId xulyId { get; set; }
        [Inject] private IUploadService UploadService { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IMonAnService monAnService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        #endregion
        #region Model
        private MonAnFormModel model = new();
        /// <summary>
        /// Holds the dish and its detail rows in one object, so the EditForm can bind and validate
        /// against a single model.
        /// </summary>
        public class MonAnFormModel
        {
            public MonAn MonAn { get; set; } = new();
            public List<ChiTietMonAnDTO> DanhSachChiTiet { get; set; } = new();
        }
        private string successMessage = "";
        private bool showSuccessMessage = false;
        /// <summary>
        /// Gate for HandleValidSubmit; only the submit button's click sets it, and each failure
        /// path inside the handler sets it back to false.
        /// </summary>
        private bool submitcheck = false;
        #endregion
        #region Giao diện
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/ThemMonAn.css\" rel=\"stylesheet\">\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "header");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "back-btn");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddMarkupContent(8, "<i class=\"fas fa-arrow-left\"></i> Quay lại\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n        ");
            builder.AddMarkupContent(10, "<h1>🍽\uFE0F Thêm Món Ăn</h1>");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n    ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "form-container");
            if (showSuccessMessage)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "success-message");
                builder.AddContent(16, successMessage);
                builder.CloseElement();
            }
            // OnValidSubmit fires only after the DataAnnotationsValidator below finds no errors in
            // the edit context.
            builder.OpenComponent<EditForm>(17);
            builder.AddComponentParameter(18, "Model", model);
            builder.AddComponentParameter(19, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(21);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(22, "\r\n\r\n            \r\n            ");
                formBuilder.OpenElement(23, "div");
                formBuilder.AddAttribute(24, "class", "form-section");
                formBuilder.AddMarkupContent(25, "<h3>📋 Thông tin món ăn</h3>\r\n\r\n                ");

                formBuilder.OpenElement(26, "div");
                formBuilder.AddAttribute(27, "class", "form-group");
                formBuilder.AddMarkupContent(28, "<label>Tên món ăn</label>\r\n                    ");
                formBuilder.OpenComponent<InputText>(29);
                // The oninput value is passed through to the input element as an extra attribute,
                // so OnTenChanged runs on every keystroke, while ValueChanged writes Ten only when
                // the change event fires.
                formBuilder.AddComponentParameter(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTenChanged));
                formBuilder.AddComponentParameter(31, "Value", model.MonAn.Ten);
                formBuilder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.MonAn.Ten = value));
                formBuilder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => model.MonAn.Ten));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(34, "\r\n                ");

                formBuilder.OpenElement(35, "div");
                formBuilder.AddAttribute(36, "class", "form-group");
                formBuilder.AddMarkupContent(37, "<label>Hạn sử dụng</label>\r\n                    ");
                formBuilder.OpenComponent<InputDate<DateTime?>>(38);
                formBuilder.AddComponentParameter(39, "Value", model.MonAn.HanSuDung);
                formBuilder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => model.MonAn.HanSuDung = value));
                formBuilder.AddComponentParameter(41, "ValueExpression", (Expression<Func<DateTime?>>)(() => model.MonAn.HanSuDung));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(42, "\r\n                ");

                formBuilder.OpenElement(43, "div");
                formBuilder.AddAttribute(44, "class", "form-group");
                formBuilder.AddMarkupContent(45, "<label>Mô tả</label>\r\n                    ");
                formBuilder.OpenComponent<InputTextArea>(46);
                formBuilder.AddComponentParameter(47, "rows", "3");
                formBuilder.AddComponentParameter(48, "Value", model.MonAn.Mota);
                formBuilder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.MonAn.Mota = value));
                formBuilder.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => model.MonAn.Mota));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(51, "\r\n\r\n            \r\n            ");

                // The child receives the current list object and Id. After ResetForm replaces
                // model, the next render hands it a fresh empty list and a newly fetched Id.
                formBuilder.OpenComponent<ThemChiTietMonAn>(52);
                formBuilder.AddComponentParameter(53, "DanhSachChiTiet", model.DanhSachChiTiet);
                formBuilder.AddComponentParameter(54, "MonAnId", model.MonAn.Id);
                formBuilder.AddComponentParameter(55, "ButtonText", "+ Tạm thêm");
                formBuilder.AddComponentParameter(56, "ShowFileUpload", true);
                formBuilder.AddComponentParameter(57, "ShowDescription", false);
                formBuilder.AddComponentParameter(58, "ShowStatus", false);
                formBuilder.AddComponentParameter(59, "ShowCancelButton", false);
                formBuilder.AddComponentParameter(60, "AllowEditInTable", true);
                formBuilder.AddComponentParameter(61, "OnThemChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietAdded));
                formBuilder.AddComponentParameter(62, "OnXoaChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietRemoved));
                formBuilder.AddComponentParameter(63, "OnSuaChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietEdited));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(64, "\r\n\r\n            ");

                formBuilder.OpenElement(65, "div");
                formBuilder.AddAttribute(66, "class", "form-actions");
                formBuilder.OpenElement(67, "button");
                formBuilder.AddAttribute(68, "type", "submit");
                // Sets the flag that HandleValidSubmit checks before it posts anything.
                formBuilder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => submitcheck = true));
                formBuilder.AddAttribute(70, "class", "btn btn-primary");
                formBuilder.AddMarkupContent(71, "✅ Thêm món ăn và toàn bộ chi tiết");
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(72, "\r\n                ");
                formBuilder.OpenElement(73, "button");
                // type "button" keeps the reset button from submitting the EditForm.
                formBuilder.AddAttribute(74, "type", "button");
                formBuilder.AddAttribute(75, "class", "btn btn-secondary");
                formBuilder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
                formBuilder.AddMarkupContent(77, "🔄 Làm mới");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
        #region Tải Id và xử lý Id
        /// <summary>
        /// Also called by ResetForm, so every new blank form gets its own Id from the service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            model.MonAn.Id = await monAnService.GetIdMonAn();
        }

        private async Task HandleValidSubmit()
        {
            try
            {
                // With the flag false the handler does nothing, even though validation has passed.
                if (submitcheck)
                {
                var monAnResponse = await apiService.PostAsync<MonAn, MonAn>("MonAn", model.MonAn);

                // A null response counts as failure; nothing further is sent, and clearing the
                // flag means the next submit needs another button click.
                if (monAnResponse == null)
                {
                    successMessage = "❌ Lỗi khi thêm món ăn.";
                    showSuccessMessage = true;
                    submitcheck = false;
                    return;
                }

                var soLoi = 0;
                foreach (var chiTiet in model.DanhSachChiTiet)
                {
                    // Each row is linked to the Id the API returned for the dish, not to the
                    // form's Id, and then mapped to ChiTietMonAn for posting.
                    chiTiet.MonAnId = monAnResponse.Id;
                    if (await apiService.PostAsync<ChiTietMonAn, ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet)) == null) soLoi++;
                }
                // Rows are posted one by one and failures are only counted. For example, with 5
                // rows and 2 null responses the message reports 2, while the dish and the other 3
                // rows have already been sent and nothing here removes them.
                if (soLoi > 0)
                {
                    successMessage = $"❌ Lỗi khi thêm {soLoi} chi tiết.";
                    showSuccessMessage = true;
                    submitcheck = false;
                    return;
                }
                // Navigation is requested first; the success message and ResetForm run after it in
                // the same handler.
                Navigation.NavigateTo("/quanlysanpham", forceLoad: false, replace: false);

                successMessage = "✅ Đã thêm món ăn và các chi tiết thành công.";
                showSuccessMessage = true;
                await ResetForm();
                }
            }
            catch (Exception ex)
            {
                // Any exception from posting or mapping ends up here and only sets the message.
                // Records posted before the exception are left as they are, and submitcheck is not
                // reset on this path.
                successMessage = $"❌ Lỗi: {ex.Message}";
                showSuccessMessage = true;
            }
        }

        /// <summary>
        /// Replacing model discards both the dish fields and the detail list, and re-running
        /// OnInitializedAsync fetches a new Id before the re-render.
        /// </summary>
        private async Task ResetForm()
        {
            model = new MonAnFormModel();
            await OnInitializedAsync();
            StateHasChanged();
        }
        #endregion
        #region Xử lý dữ liệu
        private void OnTenChanged(ChangeEventArgs e)
        {
            var tenMonAn = e.Value?.ToString() ?? "";

            // An empty name leaves the current Id untouched, so clearing the field keeps the last
            // slug or the fetched Id.
            if (!string.IsNullOrEmpty(tenMonAn))
            {
                // Only the letters listed here are mapped to plain ones; any other non-ASCII
                // letter is dropped by the regex below. For example, "Cơm Gà 2" becomes "cơm gà
                // 2", then "cơmgà2", then "comgà2", and finally "comg2" once the regex removes
                // "à".
                var slug = tenMonAn
                    .ToLower()
                    .Replace(" ", "")
                    .Replace("đ", "d")
                    .Replace("ă", "a")
                    .Replace("â", "a")
                    .Replace("ê", "e")
                    .Replace("ô", "o")
                    .Replace("ơ", "o")
                    .Replace("ư", "u");

                model.MonAn.Id = Regex.Replace(slug, "[^a-z0-9]", ""); // chỉ giữ chữ và số
            }
        }
        /// <summary>
        /// These handlers only log the row Id; what gets saved is whatever the list holds at submit
        /// time.
        /// </summary>
        private async Task OnChiTietAdded(ChiTietMonAnDTO chiTiet)
        {
            Console.WriteLine($"Đã thêm chi tiết: {chiTiet.Id}");
        }

        private async Task OnChiTietRemoved(ChiTietMonAnDTO chiTiet)
        {
            Console.WriteLine($"Đã xóa chi tiết: {chiTiet.Id}");
        }

        private async Task OnChiTietEdited(ChiTietMonAnDTO chiTiet)
        {
            Console.WriteLine($"Đã sửa chi tiết: {chiTiet.Id}");
        }
        #endregion
        #region Chức năng phụ
        /// <summary>
        /// Leaves the page without saving, and the form state is discarded.
        /// </summary>
        private void GoBack()
        {
            Navigation.NavigateTo("/quanlysanpham");
        }
        #endregion
    }
}
