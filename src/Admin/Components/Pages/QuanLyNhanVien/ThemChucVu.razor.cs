/*
 * Shows a hand-built Blazor modal for creating or editing a ChucVu record that has a name and a
 * description. The parent passes showModal, type, id and the starting text. OnParametersSetAsync
 * copies that text into private working fields, and the InputText and InputTextArea components
 * bind to those fields. The primary button checks the name, then posts a new record when type is
 * "add" and otherwise puts one with the given id. It then raises OnLoad and calls Close, which
 * clears the state and raises OnClose.
 */
using System.Linq.Expressions;
using API.Models;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public class ThemChucVu : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IApiService apiService { get; set; }

        [Parameter] public Guid id { get; set; }
        [Parameter] public bool showModal { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }

        [Parameter] public string type { get; set; } = "add";
        [Parameter] public string itemTen { get; set; } = "";
        [Parameter] public string itemMota { get; set; } = "";

        private string newItemTen = "";
        private string newItemMota = "";
        private string successMessage = "";
        private bool showSuccessMessage = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is emitted before the showModal check, so it is rendered even
            // while the modal is hidden.
            builder.AddMarkupContent(0, "<link href=\"css/ThemDanhMuc.css\" rel=\"stylesheet\">");
            if (!showModal)
            {
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal-overlay");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-box");
            builder.AddMarkupContent(5, "<h4>Thêm mới Chức Vụ</h4>");
            // This flag is set only by a failed name check in ConfirmAddNewItem and is cleared by
            // Close, so the message persists until the modal is closed.
            if (showSuccessMessage)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "success-message");
                builder.AddContent(8, successMessage);
                builder.CloseElement();
            }
            RenderTenField(builder);
            RenderMotaField(builder);
            RenderButtons(builder);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderTenField(RenderTreeBuilder builder)
        {
            // InputText needs a ValueExpression that points at the bound field, alongside Value
            // and ValueChanged, to set up its binding.
            Expression<Func<string>> valueExpression = () => newItemTen;
            // Each render helper uses its own range of sequence numbers (20s, 40s, 60s) so the
            // diff sees stable positions whether or not the success message block is present.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "form-group");
            builder.AddMarkupContent(22, "<label>Tên</label>");
            builder.OpenComponent<InputText>(23);
            builder.AddComponentParameter(24, "class", "form-control");
            builder.AddComponentParameter(25, "Value", newItemTen);
            // The callback writes the typed text back into the working field, and because the
            // receiver is this component it re-renders afterward.
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemTen = value));
            builder.AddComponentParameter(27, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderMotaField(RenderTreeBuilder builder)
        {
            Expression<Func<string>> valueExpression = () => newItemMota;
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "form-group");
            builder.AddMarkupContent(42, "<label>Mô tả</label>");
            builder.OpenComponent<InputTextArea>(43);
            builder.AddComponentParameter(44, "class", "form-control");
            builder.AddComponentParameter(45, "rows", "3");
            builder.AddComponentParameter(46, "Value", newItemMota);
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemMota = value));
            builder.AddComponentParameter(48, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "text-end");

            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "btn btn-secondary");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(65, "Hủy");
            builder.CloseElement();

            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn btn-primary");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAddNewItem));
            // Any type other than "add" is labelled and handled as an edit.
            builder.AddContent(69, type == "add" ? "Thêm" : "Sửa");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// This runs each time the parent supplies parameters, so any text typed but not saved is
        /// replaced by itemTen and itemMota when the parent re-renders.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            newItemTen = itemTen;
            newItemMota = itemMota;
        }

        private async Task ConfirmAddNewItem()
        {
            // A name that is empty or only whitespace, such as "  ", keeps the modal open and
            // shows the error. The description may be empty.
            if (string.IsNullOrWhiteSpace(newItemTen) )
            {
                successMessage = $"❌ Lỗi khi { (type == "add" ? "Thêm" : "Sửa") } Chức vụ";
                showSuccessMessage = true;
                return;
            }
            if (type == "add")
            {
                var newItem = new ChucVu { Ten = newItemTen, Mota = newItemMota };
                await apiService.PostAsync<ChucVu, ChucVu>("ChucVu", newItem);
            }
            else
            {
                // In edit mode an empty id only raises a Swal.fire warning through JS interop, but
                // the flow still continues to OnLoad and Close below.
                if (id == Guid.Empty)
                {
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Chức vụ không có trong dữ liệu!" });
                }
                else
                {
                    var sua = new ChucVu { Id = id, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PutAsync("ChucVu", sua);
                }
            }


            // OnLoad runs before Close so the parent can reload its data before the modal is
            // hidden.
            await OnLoad.InvokeAsync();
            await Close();
        }

        private async Task Close()
        {
            // These assignments reset only this instance's copies of the parameters. The next
            // parameter set from the parent overwrites them again.
            itemTen = "";
            itemMota = "";
            newItemTen = "";
            newItemMota = "";
            showSuccessMessage = false;
            await OnClose.InvokeAsync();
        }
    }
}
