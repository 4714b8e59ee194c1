/*
 * Builds a Blazor form by hand in BuildRenderTree for one dish detail entry: four Guid picks from
 * lookup lists, a quantity, an optional status and description, and uploaded images. Below the
 * form it shows a table of the parent's DanhSachChiTiet and a modal for creating new lookup items.
 * OnInitializedAsync loads the four lookup lists. OnParametersSetAsync copies any entry under edit
 * into the working object chiTietMoi, and every input writes into that object. ThemChiTiet then
 * merges chiTietMoi into the parent's list or appends it in place, fires OnThemChiTiet and starts
 * a fresh chiTietMoi. ConfirmAddNewItem posts a new lookup item and reloads all four lists so the
 * dropdowns show it.
 */
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Admin.Components.Pages.QuanLySanPham
{
    /// <summary>
    /// Component Blazor quản lý chi tiết sản phẩm trong quá trình tạo/chỉnh sửa món ăn
    /// Tuân thủ SRP: Chỉ quản lý giao diện và tương tác đối với chi tiết sản phẩm
    /// </summary>
    public class ThemChiTietMonAn : ComponentBase
    {
        #region Services và Dependencies

        /// <summary>
        /// JS Runtime để tương tác với JavaScript (thông báo, gallery)
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Service xử lý upload hình ảnh
        /// </summary>
        [Inject] private IUploadService UploadService { get; set; }

        /// <summary>
        /// Service giao tiếp với API backend
        /// </summary>
        [Inject] private IApiService apiService { get; set; }

        #endregion

        #region Parameters (Đầu vào từ component cha)

        /// <summary>
        /// Danh sách chi tiết sản phẩm hiện tại
        /// </summary>
        [Parameter] public List<ChiTietMonAnDTO> DanhSachChiTiet { get; set; } = new();

        /// <summary>
        /// ID món ăn hiện tại (để gắn chi tiết sản phẩm)
        /// </summary>
        [Parameter] public string MonAnId { get; set; } = "";

        /// <summary>
        /// Chi tiết món ăn đang được chỉnh sửa
        /// </summary>
        [Parameter] public ChiTietMonAnDTO? ChiTietMonAnSua { get; set; }

        /// <summary>
        /// Text hiển thị trên nút thêm chi tiết
        /// </summary>
        [Parameter] public string ButtonText { get; set; } = "+ Tạm thêm";

        /// <summary>
        /// Có hiển thị mô tả chi tiết không
        /// </summary>
        [Parameter] public bool ShowDescription { get; set; } = false;

        /// <summary>
        /// Có hiển thị trạng thái không
        /// </summary>
        [Parameter] public bool ShowStatus { get; set; } = false;

        /// <summary>
        /// Có hiển thị nút upload ảnh không
        /// </summary>
        [Parameter] public bool ShowFileUpload { get; set; } = true;

        /// <summary>
        /// Có cho phép sửa số lượng trực tiếp trong bảng không
        /// </summary>
        [Parameter] public bool AllowEditInTable { get; set; } = true;

        /// <summary>
        /// Có hiển thị nút hủy không
        /// </summary>
        [Parameter] public bool ShowCancelButton { get; set; } = false;

        #endregion

        #region Parameter Events (Sự kiện gửi lên component cha)

        /// <summary>
        /// Sự kiện thông báo khi danh sách chi tiết thay đổi
        /// </summary>
        [Parameter] public EventCallback<List<ChiTietMonAnDTO>> DanhSachChiTietChanged { get; set; }

        /// <summary>
        /// Sự kiện thêm chi tiết mới
        /// </summary>
        [Parameter] public EventCallback<ChiTietMonAnDTO> OnThemChiTiet { get; set; }

        /// <summary>
        /// Sự kiện sửa chi tiết
        /// </summary>
        [Parameter] public EventCallback<ChiTietMonAnDTO> OnSuaChiTiet { get; set; }

        /// <summary>
        /// Sự kiện xóa chi tiết
        /// </summary>
        [Parameter] public EventCallback<ChiTietMonAnDTO> OnXoaChiTiet { get; set; }

        /// <summary>
        /// Sự kiện hủy thao tác
        /// </summary>
        [Parameter] public EventCallback OnHuyChiTiet { get; set; }
        #endregion

        #region Private Fields

        /// <summary>
        /// Chi tiết mới đang được tạo
        /// </summary>
        private ChiTietMonAnDTO chiTietMoi = new ChiTietMonAnDTO { DanhSachAnh = new List<Anh>(), TrangThai = true };

        /// <summary>
        /// Loại modal đang được mở (TheLoai, ThuongHieu, NhaCungCap, DongGoi)
        /// </summary>
        private string modalType = "";

        /// <summary>
        /// Tên mục mới sẽ được thêm vào
        /// </summary>
        private string newItemTen = "";

        /// <summary>
        /// Mô tả mục mới sẽ được thêm vào
        /// </summary>
        private string newItemMota = "";

        /// <summary>
        /// Thông báo kết quả thao tác thêm mới
        /// </summary>
        private string successMessage = "";

        /// <summary>
        /// Modal thêm mới có đang mở không
        /// </summary>
        private bool showModal;

        /// <summary>
        /// Có hiển thị thông báo trong modal không
        /// </summary>
        private bool showSuccessMessage;

        /// <summary>
        /// These four lists fill both the dropdowns and the name lookups in the table. They start
        /// empty, so a render before LoadDropdownData finishes shows only the placeholder options
        /// and blank name cells.
        /// </summary>
        private List<TheLoai> theLoaiList = new List<TheLoai>();
        private List<ThuongHieu> thuongHieuList = new List<ThuongHieu>();
        private List<NhaCungCap> nhaCungCapList = new List<NhaCungCap>();
        private List<DongGoi> dongGoiList = new List<DongGoi>();

        #endregion

        /// <summary>
        /// Dựng giao diện: form chi tiết, ảnh đã chọn, bảng chi tiết và modal thêm mới
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is emitted as raw markup on every render. Each builder call uses
            // a fixed literal sequence number that Blazor's diffing matches between renders. Calls
            // inside loops reuse the same numbers on every iteration. New markup should take
            // unused numbers instead of renumbering existing calls.
            builder.AddMarkupContent(0, "<link href=\"/css/ThemChiTiet.css\" rel=\"stylesheet\">");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-section");
            builder.AddMarkupContent(3, "<h3>➕ Chi tiết món ăn</h3>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "form-inline");

            // Thể loại
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "select-with-add row-layout");
            // Each input component gets the trio Value, ValueChanged and ValueExpression, which is
            // what @bind-Value would generate. Without ValueExpression the input components throw.
            // They also need an EditContext cascaded from an enclosing EditForm, so this component
            // has to sit inside one.
            builder.OpenComponent<InputSelect<Guid?>>(8);
            builder.AddComponentParameter(9, "Value", chiTietMoi.TheLoaiId);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => chiTietMoi.TheLoaiId = value));
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<Guid?>>)(() => chiTietMoi.TheLoaiId));
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(13, "option");
                // The placeholder option's value is Guid.Empty. Once the user picks it, the bound
                // id becomes Guid.Empty rather than null, while an untouched select leaves it
                // null. The duplicate check in ThemChiTiet compares ids exactly, so those two
                // states count as different.
                options.AddAttribute(14, "value", Guid.Empty);
                options.AddContent(15, "-- Thể loại --");
                options.CloseElement();
                foreach (var theLoai in theLoaiList)
                {
                    options.OpenElement(16, "option");
                    options.AddAttribute(17, "value", theLoai.Id);
                    options.AddContent(18, theLoai.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "btn-add");
            // Each "+" button only sets modal state through ShowModal with a fixed type string.
            // ConfirmAddNewItem switches on that same string later, so the literals here must
            // match its cases.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModal("TheLoai")));
            builder.AddContent(24, "+");
            builder.CloseElement();
            builder.CloseElement();

            // Thương hiệu
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "select-with-add row-layout");
            builder.OpenComponent<InputSelect<Guid?>>(28);
            builder.AddComponentParameter(29, "Value", chiTietMoi.ThuongHieuId);
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => chiTietMoi.ThuongHieuId = value));
            builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<Guid?>>)(() => chiTietMoi.ThuongHieuId));
            builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(33, "option");
                options.AddAttribute(34, "value", Guid.Empty);
                options.AddContent(35, "-- Thương hiệu --");
                options.CloseElement();
                foreach (var thuongHieu in thuongHieuList)
                {
                    options.OpenElement(36, "option");
                    options.AddAttribute(37, "value", thuongHieu.Id);
                    options.AddContent(38, thuongHieu.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "btn-add");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModal("ThuongHieu")));
            builder.AddContent(44, "+");
            builder.CloseElement();
            builder.CloseElement();

            // Nhà cung cấp
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "select-with-add row-layout");
            builder.OpenComponent<InputSelect<Guid?>>(48);
            builder.AddComponentParameter(49, "Value", chiTietMoi.NhaCungCapId);
            builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => chiTietMoi.NhaCungCapId = value));
            builder.AddComponentParameter(51, "ValueExpression", (Expression<Func<Guid?>>)(() => chiTietMoi.NhaCungCapId));
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(53, "option");
                options.AddAttribute(54, "value", Guid.Empty);
                options.AddContent(55, "-- Nhà cung cấp --");
                options.CloseElement();
                foreach (var nhaCungCap in nhaCungCapList)
                {
                    options.OpenElement(56, "option");
                    options.AddAttribute(57, "value", nhaCungCap.Id);
                    options.AddContent(58, nhaCungCap.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "type", "button");
            builder.AddAttribute(62, "class", "btn-add");
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModal("NhaCungCap")));
            builder.AddContent(64, "+");
            builder.CloseElement();
            builder.CloseElement();

            // Đóng gói
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "select-with-add row-layout");
            builder.OpenComponent<InputSelect<Guid?>>(68);
            builder.AddComponentParameter(69, "Value", chiTietMoi.DongGoiId);
            builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => chiTietMoi.DongGoiId = value));
            builder.AddComponentParameter(71, "ValueExpression", (Expression<Func<Guid?>>)(() => chiTietMoi.DongGoiId));
            builder.AddComponentParameter(72, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(73, "option");
                options.AddAttribute(74, "value", Guid.Empty);
                options.AddContent(75, "-- Đóng gói --");
                options.CloseElement();
                foreach (var dongGoi in dongGoiList)
                {
                    options.OpenElement(76, "option");
                    options.AddAttribute(77, "value", dongGoi.Id);
                    options.AddContent(78, dongGoi.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(80, "button");
            builder.AddAttribute(81, "type", "button");
            builder.AddAttribute(82, "class", "btn-add");
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModal("DongGoi")));
            builder.AddContent(84, "+");
            builder.CloseElement();
            builder.CloseElement();

            // Số lượng
            builder.OpenComponent<InputNumber<int>>(86);
            builder.AddComponentParameter(87, "placeholder", "Số lượng");
            // The min attribute is only an HTML hint passed through to the input. Nothing in this
            // class clamps Soluong, so a negative value typed or pasted in still reaches
            // ThemChiTiet.
            builder.AddMultipleAttributes(88, new Dictionary<string, object> { { "min", "0" } });
            builder.AddComponentParameter(89, "Value", chiTietMoi.Soluong);
            builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<int>(this, value => chiTietMoi.Soluong = value));
            builder.AddComponentParameter(91, "ValueExpression", (Expression<Func<int>>)(() => chiTietMoi.Soluong));
            builder.CloseComponent();

            // When ShowStatus is false the checkbox is hidden, but TrangThai still keeps its
            // default of true from ResetChiTietMoi. Entries added without the checkbox are
            // therefore active.
            if (ShowStatus)
            {
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "form-group");
                builder.OpenElement(94, "label");
                builder.OpenComponent<InputCheckbox>(95);
                builder.AddComponentParameter(96, "Value", chiTietMoi.TrangThai);
                builder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => chiTietMoi.TrangThai = value));
                builder.AddComponentParameter(98, "ValueExpression", (Expression<Func<bool>>)(() => chiTietMoi.TrangThai));
                builder.CloseComponent();
                builder.AddMarkupContent(99, " Trạng thái hoạt động ");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Each change event runs OnFileSelected, which uploads the files and appends them to
            // chiTietMoi.DanhSachAnh. The accept filter only narrows the browser's file picker and
            // does not check the files' content.
            if (ShowFileUpload)
            {
                builder.OpenComponent<InputFile>(100);
                builder.AddComponentParameter(101, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(102, "multiple", true);
                builder.AddComponentParameter(103, "accept", "image/*");
                builder.CloseComponent();
            }

            if (ShowDescription)
            {
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "form-group full-width");
                builder.AddMarkupContent(106, "<label>Mô tả chi tiết</label>");
                builder.OpenComponent<InputTextArea>(107);
                builder.AddComponentParameter(108, "rows", "2");
                builder.AddComponentParameter(109, "placeholder", "Nhập mô tả chi tiết");
                builder.AddComponentParameter(110, "Value", chiTietMoi.Mota);
                builder.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<string>(this, value => chiTietMoi.Mota = value));
                builder.AddComponentParameter(112, "ValueExpression", (Expression<Func<string>>)(() => chiTietMoi.Mota));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Ảnh đã chọn
            if (chiTietMoi.DanhSachAnh?.Any() ?? false)
            {
                // This preview shows only the images on the working object chiTietMoi, not those
                // of entries already in the table. It disappears once ThemChiTiet or HuyChiTiet
                // resets the form.
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "image-preview");
                builder.AddMarkupContent(115, "<h4>Ảnh đã chọn</h4>");
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "image-count-badge");
                builder.AddContent(118, chiTietMoi.DanhSachAnh.Count);
                builder.AddMarkupContent(119, " ảnh");
                builder.CloseElement();

                builder.OpenElement(121, "div");
                builder.AddAttribute(122, "class", "image-gallery");
                foreach (var image in chiTietMoi.DanhSachAnh)
                {
                    builder.OpenElement(123, "div");
                    builder.AddAttribute(124, "class", "image-item");
                    builder.AddAttribute(125, "data-title", image.Ten);
                    builder.OpenElement(126, "img");
                    builder.AddAttribute(127, "src", image.DuongDan);
                    builder.AddAttribute(128, "alt", image.Ten);
                    // The lambda captures the foreach variable, and C# gives each iteration its
                    // own copy. Each thumbnail therefore opens its own image, and each × button
                    // removes its own Anh.
                    builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowImageLightbox(image.DuongDan)));
                    builder.CloseElement();
                    builder.OpenElement(131, "button");
                    builder.AddAttribute(132, "type", "button");
                    builder.AddAttribute(133, "class", "btn-delete-image");
                    builder.AddAttribute(134, "title", "Xóa ảnh: " + image.Ten);
                    builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XoaAnh(image)));
                    builder.AddMarkupContent(136, "×");
                    builder.CloseElement();
                    builder.OpenElement(138, "div");
                    builder.AddAttribute(139, "class", "image-info");
                    builder.AddContent(140, image.Ten);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Nút thêm / hủy
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "style", "text-align: center");
            builder.OpenElement(143, "button");
            builder.AddAttribute(144, "class", "btn btn-success");
            builder.AddAttribute(145, "type", "button");
            // The add button is type="button", so clicking it does not submit an enclosing
            // EditForm. It only runs ThemChiTiet.
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ThemChiTiet));
            builder.AddContent(147, ButtonText);
            builder.CloseElement();
            if (ShowCancelButton)
            {
                builder.OpenElement(148, "button");
                builder.AddAttribute(149, "class", "btn btn-secondary");
                builder.AddAttribute(150, "type", "button");
                builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HuyChiTiet));
                builder.AddMarkupContent(152, "Hủy");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Bảng chi tiết
            if (DanhSachChiTiet.Any())
            {
                // The table renders only when the parent's list has at least one entry. Its
                // optional columns follow ShowDescription and ShowStatus in the same order as the
                // header cells, so both blocks must change together.
                builder.OpenElement(153, "table");
                builder.AddAttribute(154, "class", "table");
                builder.OpenElement(155, "thead");
                builder.OpenElement(156, "tr");
                builder.AddMarkupContent(157, "<th>Thể loại</th>");
                builder.AddMarkupContent(158, "<th>Thương hiệu</th>");
                builder.AddMarkupContent(159, "<th>Nhà CC</th>");
                builder.AddMarkupContent(160, "<th>Đóng gói</th>");
                builder.AddMarkupContent(161, "<th>Số lượng</th>");
                if (ShowDescription)
                {
                    builder.AddMarkupContent(162, "<th>Mô tả</th>");
                }
                if (ShowStatus)
                {
                    builder.AddMarkupContent(163, "<th>Trạng thái</th>");
                }
                builder.AddMarkupContent(164, "<th>Ảnh</th>");
                builder.AddMarkupContent(165, "<th>Thao tác</th>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(167, "tbody");
                foreach (var ct in DanhSachChiTiet)
                {
                    builder.OpenElement(168, "tr");

                    builder.OpenElement(169, "td");
                    // Each name cell looks up the entry's id in the loaded list. An id that is
                    // null, Guid.Empty, or not yet loaded yields null through ?., and the cell
                    // renders empty.
                    builder.AddContent(170, theLoaiList.FirstOrDefault(x => x.Id == ct.TheLoaiId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(172, "td");
                    builder.AddContent(173, thuongHieuList.FirstOrDefault(x => x.Id == ct.ThuongHieuId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(175, "td");
                    builder.AddContent(176, nhaCungCapList.FirstOrDefault(x => x.Id == ct.NhaCungCapId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(178, "td");
                    builder.AddContent(179, dongGoiList.FirstOrDefault(x => x.Id == ct.DongGoiId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(181, "td");
                    // AllowEditInTable gates both the inline quantity editor here and the Sửa
                    // button further down. When it is false the quantity shows as plain text.
                    if (AllowEditInTable)
                    {
                        builder.OpenComponent<InputNumber<int>>(182);
                        builder.AddComponentParameter(183, "placeholder", "Số lượng");
                        builder.AddMultipleAttributes(184, new Dictionary<string, object> { { "min", "0" } });
                        builder.AddComponentParameter(185, "Value", ct.Soluong);
                        // The inline editor writes straight into the entry object held in the
                        // parent's list. No callback fires, so the parent sees the new quantity
                        // only by reading its own list.
                        builder.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ct.Soluong = value));
                        builder.AddComponentParameter(187, "ValueExpression", (Expression<Func<int>>)(() => ct.Soluong));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.AddContent(188, ct.Soluong);
                    }
                    builder.CloseElement();

                    if (ShowDescription)
                    {
                        builder.OpenElement(189, "td");
                        builder.AddContent(190, ct.Mota);
                        builder.CloseElement();
                    }

                    if (ShowStatus)
                    {
                        builder.OpenElement(191, "td");
                        builder.OpenElement(192, "span");
                        builder.AddAttribute(193, "class", "badge " + (ct.TrangThai ? "badge-success" : "badge-secondary"));
                        builder.AddContent(194, ct.TrangThai ? "Hoạt động" : "Tạm dừng");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(195, "td");
                    if (ct.DanhSachAnh?.Any() ?? false)
                    {
                        builder.OpenElement(196, "img");
                        // The table shows only the first image as a 50-pixel thumbnail. For more
                        // images it appends a count of the rest; for example, three images render
                        // the first one followed by "(+2)".
                        builder.AddAttribute(197, "src", ct.DanhSachAnh.First().DuongDan);
                        builder.AddAttribute(198, "width", "50");
                        builder.CloseElement();
                        if (ct.DanhSachAnh.Count > 1)
                        {
                            builder.OpenElement(199, "small");
                            builder.AddContent(200, "(+");
                            builder.AddContent(201, ct.DanhSachAnh.Count - 1);
                            builder.AddContent(202, ")");
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();

                    builder.OpenElement(204, "td");
                    if (AllowEditInTable)
                    {
                        builder.OpenElement(205, "button");
                        builder.AddAttribute(206, "type", "button");
                        // The edit button only forwards the row to OnSuaChiTiet. This component
                        // loads an entry into the form only when the parent passes it back through
                        // ChiTietMonAnSua, which OnParametersSetAsync then copies.
                        builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuaChiTiet(ct)));
                        builder.AddAttribute(208, "class", "btn btn-warning btn-sm");
                        builder.AddMarkupContent(209, "Sửa");
                        builder.CloseElement();
                    }
                    builder.OpenElement(210, "button");
                    builder.AddAttribute(211, "type", "button");
                    builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XoaChiTiet(ct)));
                    builder.AddAttribute(213, "class", "btn btn-danger btn-sm");
                    builder.AddMarkupContent(214, "Xóa");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Modal thêm mới
            if (showModal)
            {
                // The modal renders after the main section closes, so it is a sibling of the form
                // rather than nested in it. It stays open until CloseModal, either from the Hủy
                // button or after a successful ConfirmAddNewItem.
                builder.OpenElement(215, "div");
                builder.AddAttribute(216, "class", "modal-overlay");
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "modal-box");
                builder.OpenElement(219, "h4");
                builder.AddMarkupContent(220, "Thêm mới ");
                builder.AddContent(221, modalType);
                builder.CloseElement();

                // The same successMessage slot shows the blank-name error set by
                // ConfirmAddNewItem. It stays visible until CloseModal clears showSuccessMessage.
                if (showSuccessMessage)
                {
                    builder.OpenElement(222, "div");
                    builder.AddAttribute(223, "class", "success-message");
                    builder.AddContent(224, successMessage);
                    builder.CloseElement();
                }

                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "form-group");
                builder.AddMarkupContent(227, "<label>Tên</label>");
                builder.OpenComponent<InputText>(228);
                builder.AddComponentParameter(229, "class", "form-control");
                builder.AddComponentParameter(230, "Value", newItemTen);
                builder.AddComponentParameter(231, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemTen = value));
                builder.AddComponentParameter(232, "ValueExpression", (Expression<Func<string>>)(() => newItemTen));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(234, "div");
                builder.AddAttribute(235, "class", "form-group");
                builder.AddMarkupContent(236, "<label>Mô tả</label>");
                builder.OpenComponent<InputTextArea>(237);
                builder.AddComponentParameter(238, "class", "form-control");
                builder.AddComponentParameter(239, "rows", "3");
                builder.AddComponentParameter(240, "Value", newItemMota);
                builder.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newItemMota = value));
                builder.AddComponentParameter(242, "ValueExpression", (Expression<Func<string>>)(() => newItemMota));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(244, "div");
                builder.AddAttribute(245, "class", "text-end");
                builder.OpenElement(246, "button");
                builder.AddAttribute(247, "class", "btn btn-secondary");
                builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.AddMarkupContent(249, "Hủy");
                builder.CloseElement();
                builder.OpenElement(251, "button");
                builder.AddAttribute(252, "class", "btn btn-primary");
                builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAddNewItem));
                builder.AddMarkupContent(254, "Thêm");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Lifecycle method - Khởi tạo component và load dữ liệu dropdown
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The lookup lists are loaded once, when the component initializes. Later refreshes
            // come only from ConfirmAddNewItem or from a parent calling RefreshDropdownData.
            await LoadDropdownData();
        }

        /// <summary>
        /// Load dữ liệu cho các dropdown (Thể loại, Thương hiệu, Nhà cung cấp, Đóng gói)
        /// </summary>
        private async Task LoadDropdownData()
        {
            // The four GET requests run one after another, each awaited in turn. A null result
            // becomes an empty list, so the render code can iterate without null checks. An
            // exception from any call stops the remaining loads.
            var theloai = await apiService.GetAsync<List<TheLoai>>("TheLoai");
            theLoaiList = theloai ?? new List<TheLoai>();
            var thuonghieu = await apiService.GetAsync<List<ThuongHieu>>("ThuongHieu");
            thuongHieuList = thuonghieu ?? new List<ThuongHieu>();
            var nhaCungCap = await apiService.GetAsync<List<NhaCungCap>>("NhaCungCap");
            nhaCungCapList = nhaCungCap ?? new List<NhaCungCap>();
            var dongGoi = await apiService.GetAsync<List<DongGoi>>("DongGoi");
            dongGoiList = dongGoi ?? new List<DongGoi>();
            // StateHasChanged lets callers outside the normal lifecycle, such as ConfirmAddNewItem
            // or RefreshDropdownData, redraw the dropdowns with the new data.
            StateHasChanged();
        }

        /// <summary>
        /// Lifecycle method - Xử lý khi parameter thay đổi (chi tiết món ăn được load)
        /// Tạo clone của chi tiết để tránh thay đổi dữ liệu gốc
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The clone runs on every parameter set while ChiTietMonAnSua is non-null, not just
            // the first time. Any parent re-render therefore resets the form to the edited entry's
            // values. ToList gives the form its own image list, so adding or removing images here
            // leaves the original entry's list untouched. The Anh objects themselves are shared.
            if (ChiTietMonAnSua != null)
            {
                chiTietMoi = new ChiTietMonAnDTO
                {
                    Id = ChiTietMonAnSua.Id,
                    MonAnId = ChiTietMonAnSua.MonAnId,
                    TheLoaiId = ChiTietMonAnSua.TheLoaiId,
                    ThuongHieuId = ChiTietMonAnSua.ThuongHieuId,
                    NhaCungCapId = ChiTietMonAnSua.NhaCungCapId,
                    DongGoiId = ChiTietMonAnSua.DongGoiId,
                    Soluong = ChiTietMonAnSua.Soluong,
                    TrangThai = ChiTietMonAnSua.TrangThai,
                    Mota = ChiTietMonAnSua.Mota,
                    DanhSachAnh = ChiTietMonAnSua.DanhSachAnh?.ToList() ?? new List<Anh>()
                };
            }
        }

        /// <summary>
        /// Thêm chi tiết sản phẩm mới vào danh sách
        /// Kiểm tra trùng lặp và gộp số lượng nếu có chi tiết tương tự
        /// </summary>
        private async Task ThemChiTiet()
        {
            // Without a dish id the entry cannot be attached. A browser alert is shown and nothing
            // is added or reset.
            if (string.IsNullOrEmpty(MonAnId))
            {
                await JSRuntime.InvokeVoidAsync("alert", "Vui lòng nhập thông tin món ăn trước");
                return;
            }

            // MonAnId is stamped just before insertion. The value is taken from the parameter at
            // click time rather than when the form was filled.
            chiTietMoi.MonAnId = MonAnId;

            // Kiểm tra xem đã tồn tại chi tiết với cùng thông số chưa
            var chiTietTrungLap = DanhSachChiTiet.FirstOrDefault(x =>
                x.TheLoaiId == chiTietMoi.TheLoaiId &&
                x.ThuongHieuId == chiTietMoi.ThuongHieuId &&
                x.NhaCungCapId == chiTietMoi.NhaCungCapId &&
                x.DongGoiId == chiTietMoi.DongGoiId);

            // Merging applies only when adding, not when editing. Two entries are duplicates when
            // all four ids match exactly, with null matching null. For example, an existing entry
            // with Soluong 5 and a new one with the same four ids and Soluong 3 leave a single
            // entry with Soluong 8 and both sets of images.
            if (chiTietTrungLap != null && ChiTietMonAnSua == null)
            {
                // Gộp vào chi tiết đã có
                chiTietTrungLap.Soluong += chiTietMoi.Soluong;
                if (chiTietMoi.DanhSachAnh != null)
                {
                    chiTietTrungLap.DanhSachAnh.AddRange(chiTietMoi.DanhSachAnh);
                }
            }
            else
            {
                // Tạo chi tiết mới
                chiTietMoi.Id = Guid.NewGuid();
                // The entry gets a fresh Guid on this path, including in edit mode, where it
                // replaces the Id copied from ChiTietMonAnSua. The parent's list is mutated in
                // place rather than replaced.
                DanhSachChiTiet.Add(chiTietMoi);
            }

            // The callback receives chiTietMoi, the object just filled in, even when it was merged
            // into an existing entry. In the merge case that object is not itself in the list.
            await OnThemChiTiet.InvokeAsync(chiTietMoi);
            // A new object has to replace chiTietMoi after adding. The one just appended now lives
            // in the parent's list, and further form edits would otherwise change the listed
            // entry.
            ResetChiTietMoi();
        }

        /// <summary>
        /// Editing is left entirely to the parent. This method does not touch the form state or the
        /// list.
        /// </summary>
        private async Task SuaChiTiet(ChiTietMonAnDTO chiTiet)
        {
            await OnSuaChiTiet.InvokeAsync(chiTiet);
        }

        private async Task XoaChiTiet(ChiTietMonAnDTO chiTiet)
        {
            // Removal is by reference, so only the exact object from the row is removed. The list
            // changes first, then the parent is notified.
            DanhSachChiTiet.Remove(chiTiet);
            await OnXoaChiTiet.InvokeAsync(chiTiet);
        }

        /// <summary>
        /// The form is cleared before the parent hears about the cancel. If the parent keeps
        /// ChiTietMonAnSua set, the next parameter set copies the edited entry back in.
        /// </summary>
        private async Task HuyChiTiet()
        {
            ResetChiTietMoi();
            await OnHuyChiTiet.InvokeAsync();
        }

        private void ResetChiTietMoi()
        {
            // A fresh object always carries an empty image list and TrangThai true. OnFileSelected
            // and XoaAnh rely on DanhSachAnh being non-null.
            chiTietMoi = new ChiTietMonAnDTO
            {
                DanhSachAnh = new List<Anh>(),
                TrangThai = true
            };
        }

        // Xử lý upload nhiều file
        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            // FileCount is passed as the maximum, so GetMultipleFiles does not throw for large
            // selections. Take(10) then handles only the first ten; selecting 12 files uploads 10
            // and silently ignores the other 2.
            foreach (var file in e.GetMultipleFiles(e.FileCount).Take(10))
            {
                // Uploads run one at a time in selection order. A result that is null or has an
                // empty Url is skipped without any message, and the loop continues with the next
                // file.
                var uploadResult = await UploadService.UploadImageAsync(file);
                if (uploadResult != null && !string.IsNullOrEmpty(uploadResult.Url))
                {
                    chiTietMoi.DanhSachAnh.Add(new Anh
                    {
                        Id = Guid.NewGuid(),
                        Ten = uploadResult.FileName,
                        DuongDan = uploadResult.Url
                    });
                    // Calling StateHasChanged after each successful upload grows the preview one
                    // image at a time, rather than all at once when the loop ends.
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Removes the Anh by reference from the working list only. In edit mode that list is the
        /// copy made in OnParametersSetAsync, so the listed entry keeps its images until the form
        /// is added back.
        /// </summary>
        private void XoaAnh(Anh anh)
        {
            chiTietMoi.DanhSachAnh.Remove(anh);
        }

        /// <summary>
        /// This relies on a JavaScript object imageGallery with a showLightbox function being
        /// present on the page. The interop call fails if it is not defined.
        /// </summary>
        private async Task ShowImageLightbox(string imageSrc)
        {
            await JSRuntime.InvokeVoidAsync("imageGallery.showLightbox", imageSrc);
        }

        /// <summary>
        /// Opening the modal clears the name and description inputs but not the message flag.
        /// CloseModal resets that flag, so every path that closes the modal clears it.
        /// </summary>
        private void ShowModal(string type)
        {
            modalType = type;
            newItemTen = "";
            newItemMota = "";
            showModal = true;
        }

        /// <summary>
        /// The inputs are not cleared here; ShowModal clears them on the next open.
        /// </summary>
        private void CloseModal()
        {
            showModal = false;
            showSuccessMessage = false;
            modalType = "";
        }

        /// <summary>
        /// A blank or whitespace-only name shows the error message and keeps the modal open with
        /// the current input intact. No request is sent.
        /// </summary>
        private async Task ConfirmAddNewItem()
        {
            if (string.IsNullOrWhiteSpace(newItemTen))
            {
                successMessage = $"❌ Lỗi khi thêm {modalType}";
                showSuccessMessage = true;
                return;
            }

            // The new item's id is generated here on the client and sent with the item.
            var newId = Guid.NewGuid();

            // A modalType matching no case posts nothing but still closes the modal. The posted
            // result is not checked or used; the new item appears only through the reload that
            // follows.
            switch (modalType)
            {
                case "TheLoai":
                    var tl = new TheLoai { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<TheLoai, TheLoai>("TheLoai", tl);
                    // All four lists are reloaded, not only the one that changed. The new item
                    // then shows up in its dropdown, but it is not selected automatically.
                    await LoadDropdownData();
                    break;
                case "ThuongHieu":
                    var th = new ThuongHieu { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<ThuongHieu, ThuongHieu>("ThuongHieu", th);
                    await LoadDropdownData();
                    break;
                case "NhaCungCap":
                    var ncc = new NhaCungCap { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<NhaCungCap, NhaCungCap>("NhaCungCap", ncc);
                    await LoadDropdownData();
                    break;
                case "DongGoi":
                    var dg = new DongGoi { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<DongGoi, DongGoi>("DongGoi", dg);
                    await LoadDropdownData();
                    break;
            }

            // The modal closes after any switch case. It stays open only on the blank-name path or
            // if a call throws.
            CloseModal();
        }

        /// <summary>
        /// This is public for a parent holding a component reference. It discards the working entry
        /// and its image previews and redraws.
        /// </summary>
        public void ClearForm()
        {
            ResetChiTietMoi();
            StateHasChanged();
        }

        // Method để tải lại dữ liệu dropdown từ component khác
        public async Task RefreshDropdownData()
        {
            // This is public so a parent can reload the lookups after changing them elsewhere.
            // StateHasChanged runs twice in a row here, once inside LoadDropdownData and once
            // after it.
            await LoadDropdownData();
            StateHasChanged();
        }
    }
}
