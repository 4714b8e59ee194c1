/*
 * Shows a modal form for adding or editing an employee, built by hand with a RenderTreeBuilder,
 * and hosts a nested ThemChucVu component for adding a new position. The form edits a private
 * NhanVienDTO copy, which OnParametersSetAsync refills from the nv parameter whenever isEdit is
 * true, while OnInitializedAsync loads the position list for the dropdown. On valid submit,
 * SaveNhanVien checks the name and age, then writes a NguoiDung record and a NhanVien record
 * through the API service: PUT when editing, POST when adding, with the new NguoiDung's Id passed
 * into the NhanVien. Each outcome is reported with a Swal.fire alert. Saves that get past the
 * checks end in CloseModel, which resets the form and invokes OnLoad before OnClose.
 */
using AutoMapper;
using Admin.Components.Pages.QuanLyChucVu;
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public class ThemSuaNhanVien : ComponentBase
    {

        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }
        [Parameter]
        public bool showModal { get; set; } = false;
        [Parameter] public bool isEdit { get; set; } = false;

        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        /// <summary>
        /// The EditForm is bound to this instance, so replacing it (in CloseModel or
        /// OnParametersSetAsync) gives the form a new model. It starts with the current date and
        /// time, while CloseModel resets it to midnight of today.
        /// </summary>
        private NhanVienDTO currentnhanvien = new NhanVienDTO { NgaySinh = DateTime.Now };
        /// <summary>
        /// In edit mode its fields are copied into a fresh currentnhanvien, so typing in the form
        /// never changes this object.
        /// </summary>
        [Parameter] public NhanVienDTO nv { get; set; } = new NhanVienDTO();
        /// <summary>
        /// Filled by OnInitializedAsync. Until that call returns, the dropdown shows only its
        /// placeholder option.
        /// </summary>
        List<ChucVu> chucVus = new();
        /// <summary>
        /// Controls whether the nested ThemChucVu modal is shown. The "+" button sets it and that
        /// component's OnClose clears it.
        /// </summary>
        private bool showChucVu = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only the employee modal depends on showModal. The ThemChucVu component below is
            // rendered either way, so the two modals are shown independently.
            if (showModal)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal fade show d-block");
                builder.AddAttribute(2, "tabindex", "-1");
                builder.AddAttribute(3, "style", "background-color: rgba(0,0,0,0.5);");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "modal-dialog modal-lg");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "modal-content");

                // Header
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "modal-header");
                builder.OpenElement(10, "h5");
                builder.AddAttribute(11, "class", "modal-title");
                if (isEdit)
                    builder.AddMarkupContent(12, "<div><i class=\"fas fa-edit me-2\"></i>Chỉnh sửa Nhân Viên</div>");
                else
                    builder.AddMarkupContent(13, "<div><i class=\"fas fa-plus me-2\"></i>Thêm nhân viên mới</div>");
                builder.CloseElement();
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "btn-close");
                // The header close button goes through CloseModel like the Cancel button, so
                // closing also resets the form and triggers the parent's OnLoad.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.CloseElement();
                builder.CloseElement();

                // Body
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "modal-body");
                builder.OpenComponent<EditForm>(20);
                builder.AddAttribute(21, "Model", currentnhanvien);
                builder.AddAttribute(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveNhanVien));
                // The EditContext argument is ignored. The lambda returns the BuildFormBody method
                // as the form's content, so the fields are rebuilt from currentnhanvien on each
                // render.
                builder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormBody));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenComponent<ThemChucVu>(24);
            builder.AddComponentParameter(25, "showModal", showChucVu);
            builder.AddComponentParameter(26, "OnClose", EventCallback.Factory.Create(this, () => showChucVu = false));
            // When a position is added, the nested component's OnLoad reruns OnInitializedAsync so
            // the dropdown picks up the new entry.
            builder.AddComponentParameter(27, "OnLoad", EventCallback.Factory.Create(this, OnInitializedAsync));
            builder.CloseComponent();
        }

        private void BuildFormBody(RenderTreeBuilder builder)
        {
            // Checks currentnhanvien against its data annotation attributes. Only when this passes
            // does the EditForm call SaveNhanVien.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.AddAttribute(2, "class", "text-danger");
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            // Each BuildTextInput call takes one outer sequence number and wraps its markup in a
            // region, so the numbers inside restart at 0 without clashing with this method's
            // numbers.
            BuildTextInput(builder, 5, "Họ *", "Nhập họ", currentnhanvien.Ho,
                value => currentnhanvien.Ho = value, () => currentnhanvien.Ho);
            BuildTextInput(builder, 6, "Tên *", "Nhập tên", currentnhanvien.Ten,
                value => currentnhanvien.Ten = value, () => currentnhanvien.Ten);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            BuildTextInput(builder, 9, "Số điện thoại *", "Nhập số điện thoại", currentnhanvien.Sdt,
                value => currentnhanvien.Sdt = value, () => currentnhanvien.Sdt);
            BuildTextInput(builder, 10, "Email *", "Nhập email", currentnhanvien.Gmail,
                value => currentnhanvien.Gmail = value, () => currentnhanvien.Gmail);
            builder.CloseElement();

            // Ngày sinh
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-3");
            builder.AddMarkupContent(13, "<label class=\"form-label\">Ngày Sinh</label>");
            builder.OpenComponent<InputDate<DateTime>>(14);
            builder.AddAttribute(15, "class", "form-control");
            builder.AddAttribute(16, "Value", currentnhanvien.NgaySinh);
            builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => currentnhanvien.NgaySinh = value));
            builder.AddAttribute(18, "ValueExpression", (Expression<Func<DateTime>>)(() => currentnhanvien.NgaySinh));
            builder.CloseComponent();
            builder.CloseElement();

            // Chức vụ
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mb-3");
            builder.AddMarkupContent(21, "<label class=\"form-label\">Chức vụ</label>");
            // Binds to a nullable Guid. The placeholder option's value is Guid.Empty rather than
            // an empty string.
            builder.OpenComponent<InputSelect<Guid?>>(22);
            builder.AddAttribute(23, "Value", currentnhanvien.ChucVuId);
            builder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => currentnhanvien.ChucVuId = value));
            builder.AddAttribute(25, "ValueExpression", (Expression<Func<Guid?>>)(() => currentnhanvien.ChucVuId));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(27, "option");
                options.AddAttribute(28, "value", Guid.Empty);
                options.AddContent(29, "-- Chức vụ --");
                options.CloseElement();
                foreach (var g in chucVus)
                {
                    options.OpenElement(30, "option");
                    options.AddAttribute(31, "value", g.Id);
                    options.AddContent(32, g.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "type", "button");
            builder.AddAttribute(57, "class", "btn-add");
            // Opens the nested position modal without closing or resetting the employee form.
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ThemChucVu));
            builder.AddContent(59, "+");
            builder.CloseElement();
            builder.CloseElement();

            // Trạng thái
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "row");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col-md-6");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mb-3");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(41);
            builder.AddAttribute(42, "class", "form-check-input");
            builder.AddAttribute(43, "Value", currentnhanvien.TrangThai);
            builder.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => currentnhanvien.TrangThai = value));
            builder.AddAttribute(45, "ValueExpression", (Expression<Func<bool>>)(() => currentnhanvien.TrangThai));
            builder.CloseComponent();
            builder.AddMarkupContent(46, "<label class=\"form-check-label\">Trạng thái hoạt động</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Nút
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "d-flex justify-content-end");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "btn btn-secondary me-2");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
            builder.AddMarkupContent(53, "<i class=\"fas fa-times me-2\"></i>Hủy");
            builder.CloseElement();
            // Written as raw markup, but as a submit button inside the EditForm it still triggers
            // validation and then OnValidSubmit.
            builder.AddMarkupContent(54, "<button type=\"submit\" class=\"btn btn-primary\"><i class=\"fas fa-save me-2\"></i>Lưu</button>");
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one labelled text box in a half-width column. The same valueExpression drives
        /// both the InputText binding and the ValidationMessage, so errors for that field appear
        /// directly under it.
        /// </summary>
        private void BuildTextInput(RenderTreeBuilder builder, int sequence, string label, string placeholder,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-3");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "form-label");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenComponent<InputText>(7);
            builder.AddAttribute(8, "class", "form-control");
            builder.AddAttribute(9, "placeholder", placeholder);
            builder.AddAttribute(10, "Value", value);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(12, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(13);
            builder.AddAttribute(14, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Fetches the positions from the "ChucVu" endpoint. It also runs again through the nested
        /// component's OnLoad, and each call replaces the whole list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            chucVus = await apiService.GetAsync<List<ChucVu>>("ChucVu");
        }
        /// <summary>
        /// Clears the form before notifying the parent. OnLoad is awaited before OnClose, so the
        /// parent can reload its data before it hides the modal.
        /// </summary>
        private async Task CloseModel()
        {
            currentnhanvien = new NhanVienDTO() { NgaySinh = DateTime.Today };
            await OnLoad.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        private void ThemChucVu() => showChucVu = true;
        private async Task SaveNhanVien()
        {
            // Rejects only when both Ho and Ten are blank. If either one is filled, the save
            // continues past this check.
            if (string.IsNullOrWhiteSpace(currentnhanvien.Ten)
                && string.IsNullOrWhiteSpace(currentnhanvien.Ho))
            {
                string tieude = isEdit == true ?
                    "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = $"{tieude} thất bại!",
                    text = "Chưa nhập thông tin Họ Tên",
                    confirmButtonText = "OK"
                });
                return;
            }
            // Each non-blank name part is tested for a digit, or for any character that is not a
            // letter, a combining mark, a digit or whitespace. "Nguyễn Văn" passes, "An2" fails on
            // the digit, and "O'Neil" fails on the apostrophe. A blank part is skipped.
            if ((!string.IsNullOrWhiteSpace(currentnhanvien.Ten) &&
                Regex.IsMatch(currentnhanvien.Ten, @"[\d]|[^\p{L}\p{M}0-9\s]"))
                || (!string.IsNullOrWhiteSpace(currentnhanvien.Ho) &&
                Regex.IsMatch(currentnhanvien.Ho, @"[\d]|[^\p{L}\p{M}0-9\s]")))
            {
                string tieude = isEdit == true ?
                    "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = $"{tieude} thất bại!",
                    text = "Họ hoặc tên chứa ký tự đặc biệt",
                    confirmButtonText = "OK"
                });
                return;
            }
            // Computes whole years of age. The year difference is reduced by one when this year's
            // birthday is still ahead.
            var today = DateTime.Today;
            var tuoi = today.Year - currentnhanvien.NgaySinh.Year;

            // Example: if the birth year is 13 years back but the birthday falls later in the year
            // than today, tuoi starts at 13. The birth date is then after today.AddYears(-13), so
            // tuoi becomes 12 and the check below refuses the save.
            if (currentnhanvien.NgaySinh.Date > today.AddYears(-tuoi))
                tuoi--;

            if (tuoi < 13)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Tuổi không hợp lệ!",
                    text = "Nhân viên phải từ 13 tuổi trở lên.",
                    confirmButtonText = "OK"
                });
                return;
            }
            // Edit path. The NguoiDung and NhanVien updates are sent one after the other, and
            // success is reported only if both calls return true.
            if (isEdit)
            {
                if (nv != null)
                {
                    // Carries the person fields into a NguoiDung keyed by NguoiDungId, which is
                    // then passed through the mapper before the PUT.
                    var ndUpdate = new NguoiDung
                    {
                        Id = currentnhanvien.NguoiDungId,
                        Ho = currentnhanvien.Ho,
                        Ten = currentnhanvien.Ten,
                        Sdt = currentnhanvien.Sdt,
                        Gmail = currentnhanvien.Gmail,
                        NgaySinh = currentnhanvien.NgaySinh
                    };
                    bool updatend = await apiService.PutAsync<NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(ndUpdate));
                    // Sent whatever the NguoiDung update returned, so one record can be updated
                    // while the other fails.
                    bool update = await apiService.PutAsync<NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));
                    if (updatend && update)
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "success",
                            title = "Thành công",
                            text = "Sửa nhân viên thành công."
                        });
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "warning",
                            title = "Lỗi!",
                            text = "Có lỗi khi lưu nhân viên."
                        });
                    }
                }
                else
                {
                    // Reached when edit mode has no source employee. It alerts, closes through
                    // CloseModel and returns, so the final CloseModel below is not run a second
                    // time.
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Lỗi hệ thống!",
                        text = "Nhân viên không tồn tại",
                        confirmButtonText = "OK"
                    });
                    await CloseModel();
                    return;
                }
            }
            else
            {
                // Add path. The NguoiDung record has to be created first, because the NhanVien
                // record needs its generated Id.
                var ndadd = new NguoiDung
                {
                    Ho = currentnhanvien.Ho,
                    Ten = currentnhanvien.Ten,
                    Sdt = currentnhanvien.Sdt,
                    Gmail = currentnhanvien.Gmail,
                    NgaySinh = currentnhanvien.NgaySinh
                };
                var nd = await apiService.PostAsync<NguoiDung, NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(ndadd));
                NhanVien add = null;
                if (nd != null)
                {
                    // Writes the Id returned by the API into the form model before mapping it to
                    // NhanVien, which links the new employee to the new person record.
                    currentnhanvien.NguoiDungId = nd.Id;
                    add = await apiService.PostAsync<NhanVien, NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));
                }
                // If the NguoiDung POST returned null, no NhanVien POST was made and add stays
                // null, so this reports failure.
                if (nd != null && add != null)
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "success",
                        title = "Thành công",
                        text = "Thêm nhân viên thành công."
                    });
                }
                else
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Lỗi!",
                        text = "Có lỗi khi lưu nhân viên."
                    });
                }
            }
            // Both branches close the modal, whether the API calls succeeded or failed. Only the
            // validation checks above return and leave the form open.
            await CloseModel();
        }
        /// <summary>
        /// Runs each time the parent passes parameters. In edit mode it rebuilds currentnhanvien
        /// from nv, replacing whatever the form held. In add mode it leaves currentnhanvien as it
        /// is.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (isEdit)
            {
                currentnhanvien = new NhanVienDTO
                {
                    Id = nv.Id,
                    Ho = nv.Ho,
                    Ten = nv.Ten,
                    Gmail = nv.Gmail,
                    Sdt = nv.Sdt,
                    TrangThai = nv.TrangThai,
                    NgaySinh = nv.NgaySinh,
                    NguoiDungId = nv.NguoiDungId,
                    ChucVuId = nv.ChucVuId
                };
            }

        }
    }
}
