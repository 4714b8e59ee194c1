/*
 * Blazor page, built by hand with RenderTreeBuilder, that loads one MonAn by the route's MonAnId
 * along with its ChiTietMonAnDTO entries and four lookup lists. The user can edit the MonAn's
 * fields in place, and can add, edit or flip the status of its detail entries. OnInitializedAsync
 * calls LoadData, which fills monAn, a field-by-field snapshot in originalMonAn, danhSachChiTiet
 * and the lookup lists. BuildRenderTree then reads those fields and the flags isEditMode,
 * showDetailModal and showMessage to decide what to draw. MonAn edits are bound straight into
 * monAn and are either sent with PutAsync or rolled back from the snapshot. Detail changes come
 * back from the ThemChiTietMonAn child inside a modal, and results are shown through ShowMessage,
 * a toast that hides itself after two seconds.
 */
using AutoMapper;
using API.Models;
using API.Models.DTO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Admin.Service.IService;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Linq.Expressions;
using Admin.Components.Layout;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components.Pages.QuanLySanPham
{
    /// <summary>
    /// Routed page; the MonAnId segment of the URL is bound to the MonAnId parameter and used as-is
    /// in the API paths and passed on to the child form.
    /// </summary>
    [Layout(typeof(MainLayout))]
    [Route("/mon-an/{MonAnId}")]
    public class DanhSachChiTietMonAn : ComponentBase
    {
		[Inject] private IMapper _mapper { get; set; }
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
        [Inject] private IMonAnService monAnService { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        
        /// <summary>
        /// Raw route segment, inserted as text into "MonAn/{MonAnId}" and passed to GetChiTiet, so
        /// any string the route accepts reaches the API unchanged.
        /// </summary>
        [Parameter] public string MonAnId { get; set; } = "";
        
        /// <summary>
        /// The loaded record that the page displays and edits; while it is null, BuildRenderTree
        /// shows only the header and the loading block.
        /// </summary>
        private MonAn? monAn;
        /// <summary>
        /// Separate copy of Ten, Mota, HanSuDung and TrangThai, taken after each load and each
        /// successful save; CancelEdit copies these back into monAn because the edit inputs write
        /// into monAn directly.
        /// </summary>
        private MonAn? originalMonAn;
        private List<ChiTietMonAnDTO> danhSachChiTiet = new();
        private List<ChiTietMonAnDTO> tempChiTietList = new();
        /// <summary>
        /// True while the overview shows the EditForm instead of read-only text; it also switches
        /// the main button between its edit and save look.
        /// </summary>
        private bool isEditMode = false;
        private bool showDetailModal = false;
        /// <summary>
        /// Together with editingChiTiet, tells OnChiTietAdded whether a submitted detail updates
        /// the entry chosen with EditChiTiet or is a new entry.
        /// </summary>
        private bool isEditingDetail = false;
        private ChiTietMonAnDTO? editingChiTiet = null;
        private bool showMessage = false;
        private string messageContent = "";
        private bool isSuccess = false;
        /// <summary>
        /// Increasing toast counter; each ShowMessage call records its own value so that only the
        /// most recent toast's timer hides the message.
        /// </summary>
        private int soThongBao = 0;
        /// <summary>
        /// Captured from the EditForm's ChildContent on each render; it stays null until edit mode
        /// has rendered the form at least once.
        /// </summary>
        private EditContext? editContext;

        // Dropdown data
        private List<TheLoai> theLoaiList = new();
        /// <summary>
        /// Together with theLoaiList, these are used only to turn the ids in each detail card into
        /// a Ten, with "N/A" when no entry matches.
        /// </summary>
        private List<ThuongHieu> thuongHieuList = new();
        private List<NhaCungCap> nhaCungCapList = new();
        private List<DongGoi> dongGoiList = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is emitted on every render as part of the component's markup, so
            // the page's styles come with it wherever it is shown.
            builder.AddMarkupContent(0, "<link href=\"/css/DanhSachChiTietMonAn.css\" rel=\"stylesheet\">\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");
            RenderHeader(builder);
            // The content area depends on monAn alone; if the MonAn request returned null or
            // threw, the loading block stays up and the details are not rendered.
            if (monAn == null)
            {
                builder.AddMarkupContent(3, "<div class=\"loading\"><i class=\"fas fa-spinner fa-spin\"></i> Đang tải...</div>");
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "content");
                RenderOverview(builder);
                RenderDetails(builder);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The modal and the toast are emitted after the container closes, as siblings of it,
            // so their overlays are not nested inside the page content.
            if (showDetailModal)
            {
                RenderDetailModal(builder);
            }
            if (showMessage)
            {
                RenderMessage(builder);
            }
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "header");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "back-btn");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddMarkupContent(15, "<i class=\"fas fa-arrow-left\"></i> Quay lại");
            builder.CloseElement();
            builder.AddMarkupContent(16, "<h1><i class=\"fas fa-utensils\"></i> Chi Tiết Món Ăn</h1>");
            builder.AddMarkupContent(17, "<p>Xem và chỉnh sửa thông tin chi tiết sản phẩm</p>");
            builder.CloseElement();
        }

        private void RenderOverview(RenderTreeBuilder builder)
        {
            // Non-null here because RenderOverview is only called from the branch where monAn was
            // checked for null.
            var dangBan = monAn!.TrangThai;

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "product-overview");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "product-main-info");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "product-image-placeholder");
            builder.OpenElement(36, "div");
            // TrangThai true picks the active class and icon; false picks the inactive ones, and
            // the same flag chooses the label text below.
            builder.AddAttribute(37, "class", "product-status " + (dangBan ? "status-active" : "status-inactive"));
            builder.OpenElement(38, "i");
            builder.AddAttribute(39, "class", "fas " + (dangBan ? "fa-check-circle" : "fa-times-circle"));
            builder.CloseElement();
            builder.AddContent(40, " ");
            builder.AddContent(41, dangBan ? "Đang bán" : "Ngừng bán");
            builder.CloseElement();
            builder.CloseElement();

            // The edit and view branches use separate sequence ranges (42-45 and 46-73), so the
            // diff treats a mode switch as replacing one subtree with the other.
            if (isEditMode)
            {
                builder.OpenComponent<EditForm>(42);
                builder.AddComponentParameter(43, "Model", monAn);
                builder.AddComponentParameter(44, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveMonAn));
                // The fragment stores the form's EditContext in the editContext field before
                // returning RenderEditFields; ToggleEditMode later validates through that stored
                // context.
                builder.AddComponentParameter(45, "ChildContent", (RenderFragment<EditContext>)(context => { editContext = context; return RenderEditFields; }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "product-title");
                builder.AddContent(48, monAn.Ten);
                builder.CloseElement();

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "product-id");
                builder.AddContent(51, "ID: ");
                builder.OpenElement(52, "span");
                builder.AddContent(53, monAn.Id);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "product-description");
                builder.AddContent(56, monAn.Mota);
                builder.CloseElement();

                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "product-meta");

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "meta-item");
                builder.AddMarkupContent(61, "<i class=\"fas fa-calendar\"></i> ");
                builder.OpenElement(62, "span");
                builder.AddContent(63, "HSD: ");
                builder.OpenElement(64, "span");
                // HanSuDung is nullable; when it is null the span gets null content and renders
                // empty.
                builder.AddContent(65, monAn.HanSuDung?.ToString("dd/MM/yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "meta-item");
                builder.AddMarkupContent(68, "<i class=\"fas fa-toggle-on\"></i> ");
                builder.OpenElement(69, "span");
                builder.AddContent(70, "Trạng thái: ");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", dangBan ? "text-success" : "text-danger");
                builder.AddContent(73, dangBan ? "Đang bán" : "Ngừng bán");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "edit-actions");
            builder.OpenElement(76, "button");
            // In edit mode this same button saves, because ToggleEditMode sees isEditMode true and
            // goes through validation and SaveMonAn.
            builder.AddAttribute(77, "class", "action-btn " + (isEditMode ? "btn-save" : "btn-edit"));
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditMode));
            builder.OpenElement(79, "i");
            builder.AddAttribute(80, "class", "fas " + (isEditMode ? "fa-save" : "fa-edit"));
            builder.CloseElement();
            builder.AddContent(81, " ");
            builder.AddContent(82, isEditMode ? "Lưu" : "Chỉnh sửa");
            builder.CloseElement();
            if (isEditMode)
            {
                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "class", "action-btn btn-cancel");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.AddMarkupContent(86, "<i class=\"fas fa-times\"></i> Hủy");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders inside the EditForm, so the validator and summary use the cascaded EditContext
        /// built on monAn; each input pairs Value and ValueChanged with a ValueExpression naming
        /// the same monAn property so validation messages attach to that field.
        /// </summary>
        private void RenderEditFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(100);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(101);
            builder.CloseComponent();

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "form-group");
            builder.OpenComponent<InputText>(104);
            builder.AddComponentParameter(105, "class", "form-input product-title-input");
            builder.AddComponentParameter(106, "placeholder", "Tên món ăn");
            builder.AddComponentParameter(107, "Value", monAn!.Ten);
            // Typing writes into monAn immediately, before any save; only CancelEdit's copy from
            // originalMonAn undoes it.
            builder.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<string>(this, value => monAn!.Ten = value));
            builder.AddComponentParameter(109, "ValueExpression", (Expression<Func<string>>)(() => monAn!.Ten));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "product-id");
            builder.AddContent(112, "ID: ");
            builder.OpenElement(113, "span");
            builder.AddContent(114, monAn.Id);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "form-group");
            builder.OpenComponent<InputTextArea>(117);
            builder.AddComponentParameter(118, "class", "form-textarea");
            builder.AddComponentParameter(119, "placeholder", "Mô tả món ăn");
            builder.AddComponentParameter(120, "Value", monAn.Mota);
            builder.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this, value => monAn!.Mota = value));
            builder.AddComponentParameter(122, "ValueExpression", (Expression<Func<string>>)(() => monAn!.Mota));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "product-meta");

            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "meta-item");
            builder.AddMarkupContent(127, "<i class=\"fas fa-calendar\"></i> ");
            builder.OpenElement(128, "span");
            builder.AddContent(129, "HSD: ");
            // Generic argument DateTime? matches the nullable HanSuDung, so clearing the date
            // stores null.
            builder.OpenComponent<InputDate<DateTime?>>(130);
            builder.AddComponentParameter(131, "class", "form-input-date");
            builder.AddComponentParameter(132, "Value", monAn.HanSuDung);
            builder.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => monAn!.HanSuDung = value));
            builder.AddComponentParameter(134, "ValueExpression", (Expression<Func<DateTime?>>)(() => monAn!.HanSuDung));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "meta-item");
            builder.AddMarkupContent(137, "<i class=\"fas fa-toggle-on\"></i> ");
            builder.OpenElement(138, "span");
            builder.AddContent(139, "Trạng thái: ");
            builder.OpenComponent<InputCheckbox>(140);
            builder.AddComponentParameter(141, "Value", monAn.TrangThai);
            builder.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => monAn!.TrangThai = value));
            builder.AddComponentParameter(143, "ValueExpression", (Expression<Func<bool>>)(() => monAn!.TrangThai));
            builder.CloseComponent();
            builder.AddContent(144, " Đang bán");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the section header with the add button and one card for each entry in
        /// danhSachChiTiet, in list order.
        /// </summary>
        private void RenderDetails(RenderTreeBuilder builder)
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "product-details");

            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "details-header");
            builder.AddMarkupContent(164, "<h2><i class=\"fas fa-list\"></i> Chi Tiết Món Ăn</h2>");
            builder.OpenElement(165, "button");
            builder.AddAttribute(166, "class", "btn btn-primary");
            builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDetailModal));
            builder.AddMarkupContent(168, "<i class=\"fas fa-plus\"></i> Thêm chi tiết");
            builder.CloseElement();
            builder.CloseElement();

            if (danhSachChiTiet == null)
            {
                builder.AddMarkupContent(169, "<div class=\"loading\"><i class=\"fas fa-spinner fa-spin\"></i> Đang tải chi tiết...</div>");
            }
            else
            {
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "details-grid");
                foreach (var chiTiet in danhSachChiTiet)
                {
                    RenderDetailCard(builder, chiTiet);
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds one card per detail: a status badge, edit and status-toggle buttons bound to this
        /// entry, lookup names, quantity, optional description and up to three image thumbnails.
        /// </summary>
        private void RenderDetailCard(RenderTreeBuilder builder, ChiTietMonAnDTO chiTiet)
        {
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "detail-card");

            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "detail-header");
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "detail-status " + (chiTiet.TrangThai ? "status-active" : "status-inactive"));
            builder.OpenElement(186, "i");
            builder.AddAttribute(187, "class", "fas " + (chiTiet.TrangThai ? "fa-check-circle" : "fa-times-circle"));
            builder.CloseElement();
            builder.AddContent(188, " ");
            builder.AddContent(189, chiTiet.TrangThai ? "Hoạt động" : "Tạm dừng");
            builder.CloseElement();

            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "detail-actions");
            builder.OpenElement(192, "button");
            builder.AddAttribute(193, "class", "action-btn btn-edit");
            // The lambda captures this iteration's chiTiet, so each card's button opens the modal
            // for its own entry.
            builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditChiTiet(chiTiet)));
            builder.AddMarkupContent(195, "<i class=\"fas fa-edit\">Sửa</i>");
            builder.CloseElement();
            builder.OpenElement(196, "button");
            builder.AddAttribute(197, "class", "action-btn btn-delete");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoiTrangThai(chiTiet)));
            builder.AddMarkupContent(199, "<i class=\"fas fa-trash\">Đổi trạng thái</i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "detail-content");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "detail-info");

            // Each lookup is a linear FirstOrDefault over the loaded list; a missing id, or a list
            // left empty after a failed or null response, shows "N/A".
            RenderInfoItem(builder, 204, "Thể loại:", theLoaiList.FirstOrDefault(x => x.Id == chiTiet.TheLoaiId)?.Ten ?? "N/A");
            RenderInfoItem(builder, 205, "Thương hiệu:", thuongHieuList.FirstOrDefault(x => x.Id == chiTiet.ThuongHieuId)?.Ten ?? "N/A");
            RenderInfoItem(builder, 206, "Nhà cung cấp:", nhaCungCapList.FirstOrDefault(x => x.Id == chiTiet.NhaCungCapId)?.Ten ?? "N/A");
            RenderInfoItem(builder, 207, "Đóng gói:", dongGoiList.FirstOrDefault(x => x.Id == chiTiet.DongGoiId)?.Ten ?? "N/A");

            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "info-item");
            builder.AddMarkupContent(210, "<strong>Số lượng:</strong> ");
            builder.OpenElement(211, "span");
            builder.AddAttribute(212, "class", "quantity");
            builder.AddContent(213, chiTiet.Soluong);
            builder.CloseElement();
            builder.CloseElement();

            // The description row is left out when Mota is null or empty instead of showing a
            // blank value.
            if (!string.IsNullOrEmpty(chiTiet.Mota))
            {
                RenderInfoItem(builder, 214, "Mô tả:", chiTiet.Mota);
            }
            builder.CloseElement();

            // Anhs may be null; the null-conditional plus the == true comparison treat null and
            // empty the same, so neither renders the gallery.
            if (chiTiet.Anhs?.Any() == true)
            {
                builder.OpenElement(215, "div");
                builder.AddAttribute(216, "class", "detail-images");
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "image-gallery");
                // At most three thumbnails are shown; for example, with five images there are
                // three thumbnails and a "+2" marker from Count - 3.
                foreach (var anh in chiTiet.Anhs.Take(3))
                {
                    builder.OpenElement(219, "img");
                    builder.AddAttribute(220, "src", anh.DuongDan);
                    builder.AddAttribute(221, "alt", anh.Ten);
                    // Each thumbnail captures its own anh, so a click opens the lightbox with that
                    // image's DuongDan.
                    builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowImageLightbox(anh.DuongDan)));
                    builder.CloseElement();
                }
                if (chiTiet.Anhs.Count > 3)
                {
                    builder.OpenElement(223, "div");
                    builder.AddAttribute(224, "class", "more-images");
                    builder.AddContent(225, "+");
                    builder.AddContent(226, chiTiet.Anhs.Count - 3);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Static helper used several times per card; the region gives it its own sequence space,
        /// so the inner numbers 0-6 do not collide with the caller's, and the outer sequence
        /// (204-207, 214) tells the calls apart.
        /// </summary>
        private static void RenderInfoItem(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-item");
            builder.OpenElement(2, "strong");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.AddContent(4, " ");
            builder.OpenElement(5, "span");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Modal wrapper around the ThemChiTietMonAn child; clicking the dimmed overlay or the
        /// close button calls CloseDetailModal.
        /// </summary>
        private void RenderDetailModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(260, "div");
            builder.AddAttribute(261, "class", "modal-overlay");
            builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "modal-content");
            // Stops clicks inside the dialog from bubbling to the overlay, whose onclick would
            // otherwise close the modal on any click in the form.
            builder.AddEventStopPropagationAttribute(265, "onclick", true);

            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "modal-header");
            builder.OpenElement(268, "h3");
            builder.AddContent(269, isEditingDetail ? "Chỉnh sửa" : "Thêm");
            builder.AddContent(270, " Chi Tiết Món Ăn");
            builder.CloseElement();
            builder.OpenElement(271, "button");
            builder.AddAttribute(272, "class", "btn-close");
            builder.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(274, "div");
            builder.AddAttribute(275, "class", "modal-body");
            builder.OpenComponent<ThemChiTietMonAn>(276);
            // Null when adding and the chosen entry when editing; the same flag pair also sets the
            // heading and the button text.
            builder.AddComponentParameter(277, "ChiTietMonAnSua", editingChiTiet);
            builder.AddComponentParameter(278, "MonAnId", MonAnId);
            builder.AddComponentParameter(279, "ButtonText", isEditingDetail ? "Cập nhật" : "Thêm");
            builder.AddComponentParameter(280, "ShowFileUpload", true);
            builder.AddComponentParameter(281, "ShowDescription", true);
            builder.AddComponentParameter(282, "ShowStatus", true);
            builder.AddComponentParameter(283, "ShowCancelButton", true);
            builder.AddComponentParameter(284, "AllowEditInTable", false);
            // Only this callback does any work: OnChiTietAdded handles both add and edit. The
            // removed and edited callbacks return at once.
            builder.AddComponentParameter(285, "OnThemChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietAdded));
            builder.AddComponentParameter(286, "OnXoaChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietRemoved));
            builder.AddComponentParameter(287, "OnSuaChiTiet", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, OnChiTietEdited));
            // The non-generic factory overload fits a cancel event that carries no argument.
            builder.AddComponentParameter(288, "OnHuyChiTiet", EventCallback.Factory.Create(this, CloseDetailModal));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Overlay toast whose class and icon follow isSuccess; it has no click handler and is
        /// removed only by ShowMessage's timer.
        /// </summary>
        private void RenderMessage(RenderTreeBuilder builder)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "message-overlay");
            builder.OpenElement(302, "div");
            builder.AddAttribute(303, "class", "message-box " + (isSuccess ? "success" : "error"));
            builder.OpenElement(304, "i");
            builder.AddAttribute(305, "class", "fas " + (isSuccess ? "fa-check-circle" : "fa-exclamation-circle"));
            builder.CloseElement();
            builder.AddContent(306, " ");
            builder.OpenElement(307, "span");
            builder.AddContent(308, messageContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The page loads once on initialization; later reloads happen explicitly after successful
        /// detail updates and status changes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// Loads in sequence: the MonAn, then its details, then the lookups. One try covers all
        /// three, so a failure partway leaves the earlier results in place and shows a single error
        /// toast.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                monAn = await apiService.GetAsync<MonAn>($"MonAn/{MonAnId}");
                if (monAn != null)
                {
                    // A new object with copied fields rather than a second reference, so edits
                    // bound into monAn do not also change the snapshot.
                    originalMonAn = new MonAn
                    {
                        Id = monAn.Id,
                        Ten = monAn.Ten,
                        Mota = monAn.Mota,
                        HanSuDung = monAn.HanSuDung,
                        TrangThai = monAn.TrangThai
                    };
                }

                // Lấy chi tiết món ăn
                var chiTiets = await ChiTietMonAnService.GetChiTiet(MonAnId);
                // A null result becomes an empty list, so the details grid renders with no cards
                // instead of failing in the foreach.
                danhSachChiTiet = chiTiets?.ToList() ?? new List<ChiTietMonAnDTO>();
                
                await LoadDropdownData();
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi khi tải dữ liệu: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Four sequential GETs, each falling back to an empty list on null; exceptions are not
        /// caught here and go to the caller's handler.
        /// </summary>
        private async Task LoadDropdownData()
        {
            var theLoais = await apiService.GetAsync<List<TheLoai>>("TheLoai");
            theLoaiList = theLoais ?? new List<TheLoai>();

            var thuongHieus = await apiService.GetAsync<List<ThuongHieu>>("ThuongHieu");
            thuongHieuList = thuongHieus ?? new List<ThuongHieu>();

            var nhaCungCaps = await apiService.GetAsync<List<NhaCungCap>>("NhaCungCap");
            nhaCungCapList = nhaCungCaps ?? new List<NhaCungCap>();

            var dongGois = await apiService.GetAsync<List<DongGoi>>("DongGoi");
            dongGoiList = dongGois ?? new List<DongGoi>();
        }

        /// <summary>
        /// When not editing, the button only enters edit mode. When editing, it saves unless
        /// validation fails; a null editContext makes the check null != false, which is true, so
        /// the save runs without validation.
        /// </summary>
        private async Task ToggleEditMode()
        {
            if (isEditMode)
            {
                if (editContext?.Validate() != false) await SaveMonAn();
            }
            else
            {
                isEditMode = true;
            }
        }

        private void GoBack()
        {
            // With forceLoad false, this navigates within the running app instead of reloading the
            // page from the server.
            Navigation.NavigateTo("/quanlysanpham", false);
        }

        /// <summary>
        /// Sends the whole monAn with PUT. On a false result the page stays in edit mode with the
        /// changes kept; on success it leaves edit mode and retakes the snapshot so a later cancel
        /// restores the saved values.
        /// </summary>
        private async Task SaveMonAn()
        {
            try
            {
                if (monAn != null)
                {
                    // PutAsync returns a bool here; false is treated as a rejected update, while
                    // exceptions go to the catch below.
                    var response = await apiService.PutAsync<MonAn>("MonAn", monAn);
                    if (!response)
                    {
                        ShowMessage("Lỗi khi cập nhật món ăn!", false);
                        return;
                    }
                    isEditMode = false;
                    originalMonAn = new MonAn
                    {
                        Id = monAn.Id,
                        Ten = monAn.Ten,
                        Mota = monAn.Mota,
                        HanSuDung = monAn.HanSuDung,
                        TrangThai = monAn.TrangThai
                    };
                    ShowMessage("Cập nhật món ăn thành công!", true);
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Restores the four editable fields from the snapshot and leaves edit mode; Id is not
        /// copied because it is not editable in the form.
        /// </summary>
        private void CancelEdit()
        {
            if (originalMonAn != null && monAn != null)
            {
                monAn.Ten = originalMonAn.Ten;
                monAn.Mota = originalMonAn.Mota;
                monAn.HanSuDung = originalMonAn.HanSuDung;
                monAn.TrangThai = originalMonAn.TrangThai;
            }
            isEditMode = false;
        }

        /// <summary>
        /// Clearing editingChiTiet and isEditingDetail makes the child start as an empty form, and
        /// makes OnChiTietAdded take the add-or-merge path.
        /// </summary>
        private void ShowAddDetailModal()
        {
            isEditingDetail = false;
            editingChiTiet = null;
            tempChiTietList = new List<ChiTietMonAnDTO>();
            showDetailModal = true;
        }

        /// <summary>
        /// Passes the displayed DTO itself, not a copy, as the entry being edited.
        /// </summary>
        private void EditChiTiet(ChiTietMonAnDTO chiTiet)
        {
            isEditingDetail = true;
            editingChiTiet = chiTiet;
            tempChiTietList = new List<ChiTietMonAnDTO> { chiTiet };
            showDetailModal = true;
        }

        /// <summary>
        /// Resets the modal flags and the editing target together, so the next open starts in add
        /// mode unless EditChiTiet sets it again.
        /// </summary>
        private void CloseDetailModal()
        {
            showDetailModal = false;
            isEditingDetail = false;
            editingChiTiet = null;
            tempChiTietList = new List<ChiTietMonAnDTO>();
        }
		/// <summary>
		/// Flips TrangThai on the shown DTO before mapping, so the PUT carries the new value. On a
		/// false result or an exception it flips the flag back, so the card again shows the
		/// previous status; on success it reloads everything from the server.
		/// </summary>
		private async Task DoiTrangThai(ChiTietMonAnDTO chiTiet)
		{

			// Uses the browser's confirm dialog; choosing cancel returns false and nothing is
			// changed or sent.
			bool isConfirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Bạn có chắc muốn đổi trạng thái không?");

			if (isConfirmed)
			{
				try
				{
					chiTiet.TrangThai = !chiTiet.TrangThai;
					bool response = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
					if (response)
					{
						await LoadData();
						ShowMessage("Đổi trạng thái thành công!", true);
					}
					else
					{
						chiTiet.TrangThai = !chiTiet.TrangThai;
						ShowMessage("Lỗi khi đổi trạng thái!", false);
					}
				}
				catch (Exception ex)
				{
					chiTiet.TrangThai = !chiTiet.TrangThai;
					ShowMessage("Lỗi: " + ex.Message, false);
				}
			}
		}
		/// <summary>
		/// Receives the child's submitted detail. In edit mode it updates the chosen entry;
		/// otherwise an existing entry with the same TheLoaiId, DongGoiId, NhaCungCapId and
		/// ThuongHieuId is updated, and only a new combination is POSTed.
		/// </summary>
		private async Task OnChiTietAdded(ChiTietMonAnDTO chiTiet)
        {
            try
            {
                if (isEditingDetail && editingChiTiet != null)
                {
                    // The edited entry's Id is used, so the submitted DTO replaces that record
                    // even if the child sent a different or empty Id.
                    await CapNhatChiTiet(chiTiet, editingChiTiet.Id);
                }
                else
                {
                    // Kiểm tra chi tiết đã tồn tại hay chưa
                    var chiTietExisting = danhSachChiTiet.Find(x => 
                        x.TheLoaiId == chiTiet.TheLoaiId && 
                        x.DongGoiId == chiTiet.DongGoiId && 
                        x.NhaCungCapId == chiTiet.NhaCungCapId && 
                        x.ThuongHieuId == chiTiet.ThuongHieuId);
                    
                    // A match on all four ids turns an add into an update of that entry; for
                    // example, adding the same four ids again sends a PUT with the existing Id and
                    // no new card appears.
                    if (chiTietExisting != null)
                    {
                        await CapNhatChiTiet(chiTiet, chiTietExisting.Id);
                    }
                    else
                    {
                        // Tạo chi tiết mới nếu chưa tồn tại
                        var result = await apiService.PostAsync<ChiTietMonAn, ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
                        // A null result counts as a failed add and leaves the modal open with the
                        // form content still there.
                        if (result != null)
                        {
                            await LoadDropdownData();
                            // The server's returned entity is mapped back and appended locally, so
                            // the new card appears without reloading the whole list; the lookups
                            // are reloaded first so its names can be resolved.
                            danhSachChiTiet.Add(_mapper.Map<ChiTietMonAnDTO>(result));
                            ShowMessage("Thêm chi tiết thành công!", true);
                            CloseDetailModal();
                        }
                        else
                        {
                            ShowMessage("Lỗi khi thêm chi tiết!", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi: " + ex.Message, false);
            }
        }

        // Cập nhật chi tiết hiện có
        private async Task CapNhatChiTiet(ChiTietMonAnDTO chiTiet, Guid id)
        {
            chiTiet.Id = id;
            var response = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
            if (!response)
            {
                ShowMessage("Lỗi khi cập nhật chi tiết!", false);
                return;
            }
            await LoadData(); // Tải lại dữ liệu để đảm bảo cập nhật
            ShowMessage("Cập nhật chi tiết thành công!", true);
            CloseDetailModal();
        }

        private async Task OnChiTietRemoved(ChiTietMonAnDTO chiTiet)
        {
            await Task.CompletedTask;
        }

        private async Task OnChiTietEdited(ChiTietMonAnDTO chiTiet)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Calls the JavaScript function imageGallery.showLightbox with the image path, so that
        /// function has to be present on the page for the click to work.
        /// </summary>
        private async Task ShowImageLightbox(string imageSrc)
        {
            await JSRuntime.InvokeVoidAsync("imageGallery.showLightbox", imageSrc);
        }

        /// <summary>
        /// Shows a toast right away and schedules it to hide after two seconds. The counter keeps
        /// an older timer from hiding a newer message: calls at 0 s and 1 s set soThongBao to 1 and
        /// 2, so the 2 s timer sees 1 != 2 and leaves it shown, and the 3 s timer hides it.
        /// </summary>
        private void ShowMessage(string message, bool success)
        {
            messageContent = message;
            isSuccess = success;
            showMessage = true;
            var lan = ++soThongBao;
            // Forces a render now, because ShowMessage is often called partway through a longer
            // async handler whose own re-render comes later.
            StateHasChanged();
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                // The timer runs on the thread pool, so InvokeAsync moves the state change and
                // re-render back onto the component's dispatcher.
                await InvokeAsync(() =>
                {
                    if (lan == soThongBao) showMessage = false;
                    StateHasChanged();
                });
            });
        }
    }
}
