/*
 * Renders a modal that creates or edits a record made of just a name and a description, for one of
 * four kinds chosen by modalType, and sends it to the API. The parent controls whether the modal
 * shows through showModal and seeds the text through itemTen and itemMota, which
 * OnParametersSetAsync copies into private working fields bound to the inputs. ConfirmAddNewItem
 * checks the name, builds the matching model and posts it when type is "add" or puts it with id
 * otherwise. It then raises OnLoad so the parent can reload, and calls Close, which clears the
 * fields and raises OnClose.
 */
using API.Models;
using Admin.Service.IService;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace Admin.Components.Pages.QuanLySanPham
{
    public class ThemDanhMuc : ComponentBase
    {
        #region Service
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IApiService apiService { get; set; }
        #endregion
        #region Giao diện
        /// <summary>
        /// The sequence numbers are fixed literals so Blazor can match each node between renders
        /// when diffing. When showModal is false, only the stylesheet link is emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/ThemDanhMuc.css\" rel=\"stylesheet\">");
            if (showModal)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "modal-overlay");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "modal-box");
                builder.OpenElement(5, "h4");
                builder.AddMarkupContent(6, "Thêm mới ");
                // Only "theloai", "thuonghieu" and "nhacungcap" get their own heading text; any
                // other value, "donggoi" included, falls through to the last label.
                builder.AddContent(7, modalType == "theloai" ? "Thể loại"
                    : modalType == "thuonghieu" ? "Thương Hiệu"
                    : modalType == "nhacungcap" ? "Nhà Cung Cấp"
                    : "Đóng Gói");
                builder.CloseElement();
                // This box also carries the empty-name error set by ConfirmAddNewItem, and it
                // stays visible until Close clears showSuccessMessage.
                if (showSuccessMessage)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "success-message");
                    builder.AddContent(10, successMessage);
                    builder.CloseElement();
                }
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "form-group");
                builder.AddMarkupContent(13, "<label>Tên</label>\r\n                ");
                builder.OpenComponent<InputText>(14);
                builder.AddComponentParameter(15, "class", "form-control");
                builder.AddComponentParameter(16, "Value", newItemTen);
                builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemTen = value));
                // InputText needs ValueExpression to identify the bound field for its edit
                // context, so it is given alongside Value and ValueChanged.
                builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string>>)(() => newItemTen));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(19, "\r\n            ");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "form-group");
                builder.AddMarkupContent(22, "<label>Mô tả</label>\r\n                ");
                builder.OpenComponent<InputTextArea>(23);
                builder.AddComponentParameter(24, "class", "form-control");
                builder.AddComponentParameter(25, "rows", "3");
                builder.AddComponentParameter(26, "Value", newItemMota);
                builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemMota = value));
                builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => newItemMota));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n            ");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "text-end");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "btn btn-secondary");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddMarkupContent(35, "Hủy");
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                ");
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn btn-primary");
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAddNewItem));
                // The label is "Thêm" only when type is exactly "add"; ConfirmAddNewItem uses the
                // same test to choose between POST and PUT.
                builder.AddContent(40, type == "add" ? "Thêm" : "Sửa");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        #endregion
        #region Parameter
        [Parameter] public bool showModal { get; set; } = false;
        [Parameter] public Guid id { get; set; }
        [Parameter] public string modalType { get; set; } = "";
        [Parameter] public string type { get; set; } = "add";
        [Parameter] public string check { get; set; } = "";
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }
        [Parameter] public string itemTen { get; set; } = "";
        [Parameter] public string itemMota { get; set; } = "";
        /// <summary>
        /// Working copies that the inputs edit, so typing never writes back into the parent's
        /// parameters.
        /// </summary>
        private string newItemTen = "";
        private string newItemMota = "";
        private string successMessage = "";
        private bool showSuccessMessage = false;
        /// <summary>
        /// Runs every time the parent passes parameters, so any text typed so far is overwritten
        /// again from itemTen and itemMota on each such pass.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            newItemTen = itemTen;
            newItemMota = itemMota;
        }
        
        private async Task ConfirmAddNewItem()
        {
            // An empty or whitespace-only name, such as "   ", sets the error text and returns
            // before any API call, leaving the modal open.
            if (string.IsNullOrWhiteSpace(newItemTen))
            {
                string ThemOrSua=type =="add"? "Thêm" : "Sửa";
                successMessage = $"❌ Lỗi khi {ThemOrSua} {modalType}";
                showSuccessMessage = true;
                return;
            }
            if (type == "add")
            {
                // A modalType that matches no case sends no request, but the method still goes on
                // to OnLoad and Close below.
                switch (modalType)
                {
                    case "theloai":
                        var theloai = new TheLoai
                        {
                            Ten = newItemTen,
                            Mota = newItemMota
                        };
                        // The returned record is not used; the flow reaches OnLoad and Close
                        // whatever the call returned.
                        await apiService.PostAsync<TheLoai,TheLoai>("TheLoai", theloai);
                        break;
                    case "thuonghieu":
                        var thuonghieu = new ThuongHieu
                        {
                            Ten = newItemTen,
                            Mota = newItemMota
                        };
                        await apiService.PostAsync<ThuongHieu,ThuongHieu>("ThuongHieu", thuonghieu);
                        break;
                    case "nhacungcap":
                        var nhaCungCap = new NhaCungCap
                        {
                            Ten = newItemTen,
                            Mota = newItemMota
                        };
                        await apiService.PostAsync<NhaCungCap,NhaCungCap>("NhaCungCap", nhaCungCap);
                        break;
                    case "donggoi":
                        var dongGoi = new DongGoi
                        {
                            Ten = newItemTen,
                            Mota = newItemMota
                        };
                        await apiService.PostAsync<DongGoi,DongGoi>("DongGoi", dongGoi);
                        break;
                }
            }
            else
                if (id==Guid.Empty)
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Sản phẩm không có trong dữ liệu!"});
                else
                {
                    // Each branch copies the id parameter into the model, so the record that gets
                    // updated is the one the parent identified.
                    switch (modalType)
                    {
                        case "theloai":
                            var theloai = new TheLoai
                            {
                                Id = id,
                                Ten = newItemTen,
                                Mota = newItemMota
                            };
                            await apiService.PutAsync("TheLoai", theloai);
                            break;
                        case "thuonghieu":
                            var thuonghieu = new ThuongHieu
                            {
                                Id = id,
                                Ten = newItemTen,
                                Mota = newItemMota
                            };
                            await apiService.PutAsync("ThuongHieu", thuonghieu);
                            break;
                        case "nhacungcap":
                            var nhaCungCap = new NhaCungCap
                            {
                                Id = id,
                                Ten = newItemTen,
                                Mota = newItemMota
                            };
                            await apiService.PutAsync("NhaCungCap", nhaCungCap);
                            break;
                        case "donggoi":
                            var dongGoi = new DongGoi
                            {
                                Id = id,
                                Ten = newItemTen,
                                Mota = newItemMota
                            };
                            await apiService.PutAsync("DongGoi", dongGoi);
                            break;
                    }
                }
            // OnLoad is raised before Close, so the parent reloads its data before it is told the
            // modal closed; StateHasChanged then re-renders this component with the cleared
            // fields.
            await OnLoad.InvokeAsync();
            await Close();
            StateHasChanged();
        }
        /// <summary>
        /// Clears both the parameter values and the working copies and hides the message. It does
        /// not change showModal itself; visibility depends on what the parent passes after handling
        /// OnClose.
        /// </summary>
        private async Task Close()
        {
            itemTen = "";
            itemMota = "";
            newItemTen = "";
            newItemMota = "";
            showSuccessMessage = false;
            await OnClose.InvokeAsync();
        }
        #endregion
    }
}
