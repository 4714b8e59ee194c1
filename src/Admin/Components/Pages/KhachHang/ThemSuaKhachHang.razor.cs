/*
 * Modal form component that either creates a customer or edits an existing one, and renders
 * nothing while showModal is false. In edit mode OnParametersSetAsync points currentKhachHang at
 * the khach parameter, and every input binds to currentKhachHang. A valid submit runs
 * SaveKhachHang, which checks the name, writes a NguoiDung record and a KhachHang record through
 * apiService, and reports the outcome with a Swal.fire dialog through JS interop. Every path that
 * does not return early ends in CloseModel, which resets the form model and invokes the parent's
 * OnLoad and then OnClose callbacks.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Admin.Service.IService;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.KhachHang
{
    public class ThemSuaKhachHang : ComponentBase
    {
        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback OnLoad { get; set; }

        /// <summary>
        /// Controls the whole render: when false, BuildRenderTree emits nothing, so the parent
        /// shows or hides the modal by toggling this.
        /// </summary>
        [Parameter]
        public bool showModal { get; set; }

        /// <summary>
        /// Selects the header text, the wording of warnings and, in SaveKhachHang, PUT updates
        /// instead of POST creates. It also decides whether OnParametersSetAsync copies khach into
        /// the form.
        /// </summary>
        [Parameter]
        public bool isEdit { get; set; }

        [Parameter]
        public KhachHangDTO khach { get; set; } = new KhachHangDTO();

        [Inject]
        private IMapper _mapper { get; set; }

        [Inject]
        private IApiService apiService { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// The model the EditForm validates and every input writes to. SaveKhachHang reads from it
        /// and CloseModel replaces it.
        /// </summary>
        private KhachHangDTO currentKhachHang = new KhachHangDTO();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!showModal)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "style", "background-color: rgba(0,0,0,0.5);");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-lg");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-header");
            builder.OpenElement(10, "h5");
            builder.AddAttribute(11, "class", "modal-title");
            if (isEdit)
            {
                builder.AddMarkupContent(12, "<div><i class=\"fas fa-edit me-2\"></i>Chỉnh sửa khách hàng</div>");
            }
            else
            {
                builder.AddMarkupContent(13, "<div><i class=\"fas fa-plus me-2\"></i>Thêm khách hàng mới</div>");
            }
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "btn-close");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "modal-body");
            builder.OpenComponent<EditForm>(20);
            builder.AddComponentParameter(21, "Model", currentKhachHang);
            // OnValidSubmit fires only after the DataAnnotationsValidator inside the form finds no
            // errors, so SaveKhachHang's own name checks run on top of the annotation rules.
            builder.AddComponentParameter(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveKhachHang));
            // The EditContext argument is ignored, and the fragment simply renders
            // BuildFormContent, which reads currentKhachHang directly.
            builder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.AddComponentParameter(2, "class", "text-danger");
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            // Sequence numbers 5, 6, 9 and 10 are the region numbers passed to AddTextField. Each
            // field's inner numbers restart at 0 inside its own region.
            AddTextField(builder, 5, "Họ *", "Nhập họ", currentKhachHang.Ho, value => currentKhachHang.Ho = value, () => currentKhachHang.Ho);
            AddTextField(builder, 6, "Tên *", "Nhập tên", currentKhachHang.Ten, value => currentKhachHang.Ten = value, () => currentKhachHang.Ten);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            AddTextField(builder, 9, "Số điện thoại *", "Nhập số điện thoại", currentKhachHang.Sdt, value => currentKhachHang.Sdt = value, () => currentKhachHang.Sdt);
            AddTextField(builder, 10, "Email *", "Nhập email", currentKhachHang.Gmail, value => currentKhachHang.Gmail = value, () => currentKhachHang.Gmail);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-3");
            builder.AddMarkupContent(13, "<label class=\"form-label\">Ngày Sinh</label>");
            builder.OpenComponent<InputDate<DateTime>>(14);
            builder.AddComponentParameter(15, "Value", currentKhachHang.NgaySinh);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => currentKhachHang.NgaySinh = value));
            // ValueExpression tells the input which model field it represents, so validation
            // messages and field state attach to NgaySinh.
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<DateTime>>)(() => currentKhachHang.NgaySinh));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-6");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "mb-3");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(26);
            builder.AddComponentParameter(27, "class", "form-check-input");
            builder.AddComponentParameter(28, "Value", currentKhachHang.TrangThai);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => currentKhachHang.TrangThai = value));
            builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<bool>>)(() => currentKhachHang.TrangThai));
            builder.CloseComponent();
            builder.AddMarkupContent(31, "<label class=\"form-check-label\">Trạng thái hoạt động</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "mb-3");
            builder.AddMarkupContent(34, "<label class=\"form-label\">Ghi chú</label>");
            builder.OpenComponent<InputTextArea>(35);
            builder.AddComponentParameter(36, "class", "form-control");
            builder.AddComponentParameter(37, "placeholder", "Nhập ghi chú (không bắt buộc)");
            builder.AddComponentParameter(38, "rows", "3");
            builder.AddComponentParameter(39, "Value", currentKhachHang.GhiChu);
            builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => currentKhachHang.GhiChu = value));
            builder.AddComponentParameter(41, "ValueExpression", (Expression<Func<string>>)(() => currentKhachHang.GhiChu));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "d-flex justify-content-end");
            // The cancel button has type button so it does not submit the form. It closes through
            // CloseModel without saving.
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "btn btn-secondary me-2");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
            builder.AddMarkupContent(48, "<i class=\"fas fa-times me-2\"></i>Hủy");
            builder.CloseElement();
            // This submit button triggers EditForm validation and, if the form is valid,
            // SaveKhachHang.
            builder.AddMarkupContent(49, "<button type=\"submit\" class=\"btn btn-primary\"><i class=\"fas fa-save me-2\"></i>Lưu</button>");
            builder.CloseElement();
        }

        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            // OpenRegion gives the helper its own sequence space, so it can be called several
            // times with the same inner numbers 0 to 12 without clashing with the caller's
            // numbering.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-3");
            // The label text is inserted as raw markup, so it is emitted as HTML rather than as
            // encoded text.
            builder.AddMarkupContent(4, "<label class=\"form-label\">" + label + "</label>");
            builder.OpenComponent<InputText>(5);
            builder.AddComponentParameter(6, "class", "form-control");
            builder.AddComponentParameter(7, "placeholder", placeholder);
            builder.AddComponentParameter(8, "Value", value);
            // setValue writes the typed value into currentKhachHang, and valueExpression points
            // both the input and its ValidationMessage at the same property.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(10, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddComponentParameter(12, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private async Task CloseModel()
        {
            // A fresh model with today's date means the next open in add mode starts empty. In
            // edit mode OnParametersSetAsync replaces it with khach when parameters are next set.
            currentKhachHang = new KhachHangDTO { NgaySinh = DateTime.Today };
            // OnLoad is awaited before OnClose, so the parent's load handler completes before its
            // close handler runs.
            await OnLoad.InvokeAsync();
            await OnClose.InvokeAsync();
        }

        private async Task SaveKhachHang()
        {
            try
            {
                // Blocked only when both Ho and Ten are blank; one filled-in part is enough to
                // pass this check.
                if (string.IsNullOrWhiteSpace(currentKhachHang.Ten) && string.IsNullOrWhiteSpace(currentKhachHang.Ho))
                {
                    string hanhDong = isEdit ? "Sửa" : "Thêm";
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = hanhDong + " thất bại!", text = "Chưa nhập thông tin Họ Tên", confirmButtonText = "OK" });
                    return;
                }

                // The pattern matches any digit or any character that is not a letter, combining
                // mark, ASCII digit or whitespace, so 'Trần Văn' passes while 'An2' or 'O'Neil' is
                // rejected. A null Ho or Ten makes Regex.IsMatch throw, which ends in the catch
                // block below.
                if (Regex.IsMatch(currentKhachHang.Ten, "[\\d]|[^\\p{L}\\p{M}0-9\\s]") || Regex.IsMatch(currentKhachHang.Ho, "[\\d]|[^\\p{L}\\p{M}0-9\\s]"))
                {
                    string hanhDong = isEdit ? "Sửa" : "Thêm";
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = hanhDong + " thất bại!", text = "Họ hoặc tên chứa ký tự đặc biệt", confirmButtonText = "OK" });
                    return;
                }

                if (isEdit)
                {
                    // Without a khach parameter the edit is abandoned with a warning and the modal
                    // closes.
                    if (khach != null)
                    {
                        // The NguoiDung update reuses currentKhachHang.NguoiDungId as its Id, so
                        // the PUT targets the NguoiDung linked to this customer.
                        var nguoiDung = new API.Models.NguoiDung
                        {
                            Id = currentKhachHang.NguoiDungId,
                            Ho = currentKhachHang.Ho,
                            Ten = currentKhachHang.Ten,
                            Sdt = currentKhachHang.Sdt,
                            Gmail = currentKhachHang.Gmail,
                            NgaySinh = currentKhachHang.NgaySinh
                        };
                        bool nguoiDungOk = await apiService.PutAsync<API.Models.NguoiDung>("NguoiDung", _mapper.Map<API.Models.NguoiDung>(nguoiDung));
                        // Both PUTs run in turn regardless of the first result. Success is
                        // reported only when both return true, so a failed second call after a
                        // successful first still shows the error dialog.
                        bool khachHangOk = await apiService.PutAsync<API.Models.KhachHang>("KhachHang", _mapper.Map<API.Models.KhachHang>(currentKhachHang));

                        if (nguoiDungOk && khachHangOk)
                        {
                            await JS.InvokeVoidAsync("Swal.fire", new { icon = "success", title = "Thành công", text = "Sửa khách hàng thành công." });
                        }
                        else
                        {
                            await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Có lỗi khi lưu khách hàng." });
                        }
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi hệ thống!", text = "Khách hàng không tồn tại", confirmButtonText = "OK" });
                        await CloseModel();
                        return;
                    }
                }
                else
                {
                    var nguoiDung = new API.Models.NguoiDung
                    {
                        Ho = currentKhachHang.Ho,
                        Ten = currentKhachHang.Ten,
                        Sdt = currentKhachHang.Sdt,
                        Gmail = currentKhachHang.Gmail,
                        NgaySinh = currentKhachHang.NgaySinh
                    };
                    // The created NguoiDung comes back from the POST, and its Id is needed before
                    // the KhachHang can be posted.
                    API.Models.NguoiDung nguoiDungMoi = await apiService.PostAsync<API.Models.NguoiDung, API.Models.NguoiDung>("NguoiDung", _mapper.Map<API.Models.NguoiDung>(nguoiDung));
                    API.Models.KhachHang khachHangMoi = null;
                    if (nguoiDungMoi != null)
                    {
                        // Links the new customer to the NguoiDung just created. If that POST
                        // returned null, the KhachHang POST is skipped and the error dialog is
                        // shown.
                        currentKhachHang.NguoiDungId = nguoiDungMoi.Id;
                        khachHangMoi = await apiService.PostAsync<API.Models.KhachHang, API.Models.KhachHang>("KhachHang", _mapper.Map<API.Models.KhachHang>(currentKhachHang));
                    }

                    if (nguoiDungMoi != null && khachHangMoi != null)
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new { icon = "success", title = "Thành công", text = "Thêm khách hàng thành công." });
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Có lỗi khi lưu khách hàng." });
                    }
                }

                // Reached after either a success or an error dialog, so the modal closes and the
                // parent's callbacks run in both cases.
                await CloseModel();
            }
            catch (Exception)
            {
                // Any exception from the name checks, mapping, the API calls or JS interop in the
                // try block ends here with a generic message and the modal closing.
                await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi hệ thống!", text = "Lỗi không xác định", confirmButtonText = "OK" });
                await CloseModel();
            }
        }

        protected override Task OnParametersSetAsync()
        {
            // Only edit mode adopts khach. In add mode the form keeps its current model, which
            // CloseModel last reset.
            if (isEdit)
            {
                currentKhachHang = khach;
            }
            return Task.CompletedTask;
        }
    }
}
