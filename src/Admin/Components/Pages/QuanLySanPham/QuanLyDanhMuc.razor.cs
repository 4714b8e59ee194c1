/*
 * A Blazor page that manages four lookup lists (TheLoai, ThuongHieu, NhaCungCap, DongGoi) as tabs,
 * with its render tree built by hand in code. Only the active tab's list is fetched through
 * apiService: first on initialization, then on each tab switch, and again when the child
 * ThemDanhMuc raises OnLoad. Searching filters the list already in memory into a separate filtered
 * list, and the tables render that filtered list. The add and edit buttons fill shared fields
 * (currentTab, currentAction, id, itemname, itemmota, showModal). These fields are passed to
 * ThemDanhMuc on every render, and its OnClose callback hides it again.
 */
using API.Models;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Route("/quanlydanhmuc")]
    public class QuanLyDanhMuc : ComponentBase
    {
        [Inject]
        private IConfiguration Configuration { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// apiService is the only data source here; GetAsync is called with the resource names
        /// "TheLoai", "ThuongHieu", "NhaCungCap" and "DongGoi".
        /// </summary>
        [Inject]
        private IApiService apiService { get; set; }

        /// <summary>
        /// Full lists, each replaced whole by LoadData. A tab that has never been visited keeps an
        /// empty list, so its stat card shows 0 until it is opened.
        /// </summary>
        private List<TheLoai> theLoaiList = new List<TheLoai>();
        private List<ThuongHieu> thuongHieuList = new List<ThuongHieu>();
        private List<NhaCungCap> nhaCungCapList = new List<NhaCungCap>();
        private List<DongGoi> dongGoiList = new List<DongGoi>();
        /// <summary>
        /// The tables render these lists. After LoadData each one refers to the same list object as
        /// its full list, and SearchData replaces it with a new list.
        /// </summary>
        private List<TheLoai> filteredTheLoai = new List<TheLoai>();
        private List<ThuongHieu> filteredThuongHieu = new List<ThuongHieu>();
        private List<NhaCungCap> filteredNhaCungCap = new List<NhaCungCap>();
        private List<DongGoi> filteredDongGoi = new List<DongGoi>();

        /// <summary>
        /// Tab key, which must be one of "theloai", "thuonghieu", "nhacungcap" or "donggoi" to
        /// match the switches in LoadData and SearchData. It is also sent to ThemDanhMuc as
        /// modalType.
        /// </summary>
        private string currentTab = "theloai";
        /// <summary>
        /// Live search text for each tab, updated on every keystroke. Filtering is applied only
        /// when the search button is clicked.
        /// </summary>
        private string searchTheLoai = string.Empty;
        private string searchThuongHieu = string.Empty;
        private string searchNhaCungCap = string.Empty;
        private string searchDongGoi = string.Empty;
        private string modalTitle = "";
        /// <summary>
        /// Sent to ThemDanhMuc as type. Them sets it to "add" and EditItem sets it to "sua".
        /// </summary>
        private string currentAction = "add";
        private string successMessage = "";
        private string errorMessage = "";
        private bool showModal = false;
        private bool isProcessing = false;
        private bool isLoading = false;
        /// <summary>
        /// Values of the row being edited, set by EditItem and passed to ThemDanhMuc. Close clears
        /// the name and description, but id keeps its last value.
        /// </summary>
        string itemname = "";
        string itemmota = "";
        Guid id;

        /// <summary>
        /// Sequence numbers are fixed constants. The per-tab pieces go through helpers that open a
        /// region at their own sequence, so the inner numbering in each call can restart at 0
        /// without clashing. The child component and the loading overlay are added after the
        /// container is closed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Quản lý Danh mục")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<link href=\"css/QuanLyDanhMuc.css\" rel=\"stylesheet\">");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddMarkupContent(6, "<div class=\"header\"><h1>🏷\uFE0F Quản lý Danh mục</h1><p>Quản lý thể loại, thương hiệu, nhà cung cấp và đóng gói</p></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tabs");
            RenderTabButton(builder, 9, "theloai", "🏷\uFE0F Thể loại");
            RenderTabButton(builder, 10, "thuonghieu", "🏢 Thương hiệu");
            RenderTabButton(builder, 11, "nhacungcap", "🏭 Nhà cung cấp");
            RenderTabButton(builder, 12, "donggoi", "📦 Đóng gói");
            builder.CloseElement();

            // Each banner renders only when its text is non-empty. errorMessage is filled by a
            // failed LoadData.
            if (!string.IsNullOrEmpty(successMessage))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "success-message");
                builder.AddContent(15, successMessage);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "error-message-banner");
                builder.AddContent(18, errorMessage);
                builder.CloseElement();
            }

            // All four sections are rendered on every pass, and only the one matching currentTab
            // gets the "active" class. Rows are projected to (Id, Ten, Mota) tuples so one helper
            // can serve all four model types. The setter lambda writes back into the matching
            // search field.
            RenderSection(builder, 20, "theloai", theLoaiList.Count, "Tổng thể loại", "Tìm kiếm thể loại...",
                searchTheLoai, value => searchTheLoai = value, "➕ Thêm thể loại", "Tên thể loại",
                filteredTheLoai.Select(x => (x.Id, x.Ten, x.Mota)).ToList(), "Nhấn nút \"Thêm\" để tạo thể loại mới");
            RenderSection(builder, 21, "thuonghieu", thuongHieuList.Count, "Tổng thương hiệu", "Tìm kiếm thương hiệu...",
                searchThuongHieu, value => searchThuongHieu = value, "➕ Thêm thương hiệu", "Tên thương hiệu",
                filteredThuongHieu.Select(x => (x.Id, x.Ten, x.Mota)).ToList(), "Nhấn nút \"Thêm\" để tạo thương hiệu mới");
            RenderSection(builder, 22, "nhacungcap", nhaCungCapList.Count, "Tổng nhà cung cấp", "Tìm kiếm nhà cung cấp...",
                searchNhaCungCap, value => searchNhaCungCap = value, "➕ Thêm nhà cung cấp", "Tên nhà cung cấp",
                filteredNhaCungCap.Select(x => (x.Id, x.Ten, x.Mota)).ToList(), "Nhấn nút \"Thêm\" để tạo nhà cung cấp mới");
            RenderSection(builder, 23, "donggoi", dongGoiList.Count, "Tổng loại đóng gói", "Tìm kiếm loại đóng gói...",
                searchDongGoi, value => searchDongGoi = value, "➕ Thêm đóng gói", "Tên loại đóng gói",
                filteredDongGoi.Select(x => (x.Id, x.Ten, x.Mota)).ToList(), "Nhấn nút \"Thêm\" để tạo đóng gói mới");

            builder.CloseElement();

            // Parameters are re-sent on each render, so setting showModal or the item fields and
            // re-rendering is how the child is opened, filled and closed.
            builder.OpenComponent<ThemDanhMuc>(30);
            builder.AddComponentParameter(31, "modalType", currentTab);
            builder.AddComponentParameter(32, "showModal", showModal);
            builder.AddComponentParameter(33, "type", currentAction);
            builder.AddComponentParameter(34, "itemTen", itemname);
            builder.AddComponentParameter(35, "itemMota", itemmota);
            builder.AddComponentParameter(36, "id", id);
            builder.AddComponentParameter(37, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(38, "OnLoad", EventCallback.Factory.Create(this, Load));
            builder.CloseComponent();

            // Shown while LoadData is awaiting the API.
            if (isLoading)
            {
                builder.AddMarkupContent(40, "<div class=\"loading-overlay\"><div class=\"loading-spinner\"><div class=\"spinner-border text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div><p>Đang tải dữ liệu...</p></div></div>");
            }
        }

        /// <summary>
        /// The region isolates the button's inner sequence numbers 0–3, so the four calls do not
        /// collide during diffing.
        /// </summary>
        void RenderTabButton(RenderTreeBuilder builder, int sequence, string tab, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "tab " + (currentTab == tab ? "active" : ""));
            // The lambda captures this call's tab. Clicking the button switches the tab and
            // refetches its data.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab(tab)));
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The stat card counts the full list, while the table shows the filtered rows. After a
        /// search, the card may read 10 while the table lists 3 rows.
        /// </summary>
        void RenderSection(RenderTreeBuilder builder, int sequence, string tab, int total, string statLabel, string placeholder,
            string searchValue, Action<string> setSearch, string addLabel, string columnName,
            List<(Guid Id, string Ten, string Mota)> rows, string emptyHint)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-content " + (currentTab == tab ? "active" : ""));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "stats-cards");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "stat-card");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "stat-number");
            builder.AddContent(8, total);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "stat-label");
            builder.AddContent(11, statLabel);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "management-header");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "search-box");
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "type", "text");
            builder.AddAttribute(18, "placeholder", placeholder);
            // These three calls do by hand what @bind with the oninput event would do. The value
            // is formatted into the input, the binder calls setSearch with the typed text, and
            // SetUpdatesAttributeName tells the renderer that the event keeps "value" current.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(searchValue));
            builder.AddAttribute(20, "oninput", EventCallback.Factory.CreateBinder(this, setSearch, searchValue));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-primary");
            // Runs the client-side filter for this tab; no API call is made.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SearchData(tab)));
            builder.AddContent(24, "🔍 Tìm");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "btn btn-success");
            // Opens the child in add mode for this tab.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Them(tab, "add")));
            builder.AddContent(28, addLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "table-container");
            builder.OpenElement(31, "table");
            builder.AddAttribute(32, "class", "data-table");

            builder.OpenElement(33, "thead");
            builder.OpenElement(34, "tr");
            // Four header cells, which matches the colspan of 4 in the empty-state row.
            foreach (var header in new[] { "STT", columnName, "Mô tả", "Thao tác" })
            {
                builder.OpenElement(35, "th");
                builder.AddContent(36, header);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "tbody");
            if (rows.Any())
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    var row = rows[i];
                    builder.OpenElement(38, "tr");
                    builder.OpenElement(39, "td");
                    // STT is the position in the filtered list. If a search leaves three rows,
                    // they are numbered 1 to 3 whatever their place in the full list.
                    builder.AddContent(40, i + 1);
                    builder.CloseElement();
                    builder.OpenElement(41, "td");
                    builder.OpenElement(42, "strong");
                    builder.AddContent(43, row.Ten);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(44, "td");
                    // A null, empty or whitespace-only description shows the "Chưa có mô tả"
                    // placeholder.
                    builder.AddContent(45, string.IsNullOrWhiteSpace(row.Mota) ? "Chưa có mô tả" : row.Mota);
                    builder.CloseElement();
                    builder.OpenElement(46, "td");
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "action-buttons");
                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "class", "btn btn-warning btn-sm");
                    // row is declared inside the loop, so each button's lambda keeps its own row's
                    // Id, Ten and Mota.
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditItem(tab, "sua", row.Id, row.Ten, row.Mota)));
                    builder.AddContent(52, "✏\uFE0F Sửa");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(53, "tr");
                builder.OpenElement(54, "td");
                builder.AddAttribute(55, "colspan", "4");
                builder.AddAttribute(56, "class", "empty-state");
                builder.AddMarkupContent(57, "<div class=\"empty-state-icon\">📄</div>");
                builder.OpenElement(58, "h3");
                // The message is chosen from the live search text, not from the last search
                // applied. Typing text without clicking search still switches the message to "no
                // results".
                builder.AddContent(59, string.IsNullOrEmpty(searchValue) ? "Chưa có dữ liệu" : "Không tìm thấy kết quả");
                builder.CloseElement();
                builder.OpenElement(60, "p");
                builder.AddContent(61, string.IsNullOrEmpty(searchValue) ? emptyHint : "Thử lại với từ khóa khác");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes tbody, then the table, the table container, the tab-content div and the
            // region, in that order.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The tab is set before the await so the event's first render already shows it as active.
        /// Refetching resets the filtered list to the full list, but the old search text stays in
        /// the box.
        /// </summary>
        async Task SwitchTab(string tab)
        {
            currentTab = tab;
            await LoadData(tab);
        }

        /// <summary>
        /// Only the case matching tab is fetched; an unrecognized key loads nothing. Because the
        /// handler re-renders at its first incomplete await, the overlay appears while the request
        /// is pending.
        /// </summary>
        async Task LoadData(string tab)
        {
            isLoading = true;
            errorMessage = "";
            try
            {
                switch (tab)
                {
                    case "theloai":
                        theLoaiList = await apiService.GetAsync<List<TheLoai>>("TheLoai");
                        filteredTheLoai = theLoaiList;
                        break;
                    case "thuonghieu":
                        thuongHieuList = await apiService.GetAsync<List<ThuongHieu>>("ThuongHieu");
                        filteredThuongHieu = thuongHieuList;
                        break;
                    case "nhacungcap":
                        nhaCungCapList = await apiService.GetAsync<List<NhaCungCap>>("NhaCungCap");
                        filteredNhaCungCap = nhaCungCapList;
                        break;
                    case "donggoi":
                        dongGoiList = await apiService.GetAsync<List<DongGoi>>("DongGoi");
                        filteredDongGoi = dongGoiList;
                        break;
                }
            }
            catch (Exception ex)
            {
                // On failure the list and its filtered copy keep their previous contents, and the
                // exception message is shown in the error banner.
                errorMessage = "Lỗi tải dữ liệu: " + ex.Message;
            }
            isLoading = false;
        }

        /// <summary>
        /// Filtering is a case-insensitive ordinal substring match on Ten. For example, "abc"
        /// matches "ABC Co". An empty search string matches every item, which gives back the whole
        /// list.
        /// </summary>
        void SearchData(string tab)
        {
            switch(tab)
            {
                case "theloai":
                    filteredTheLoai = theLoaiList.Where(x => x.Ten.Contains(searchTheLoai, StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                case "thuonghieu":
                    filteredThuongHieu = thuongHieuList.Where(x => x.Ten.Contains(searchThuongHieu, StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                case "nhacungcap":
                    filteredNhaCungCap = nhaCungCapList.Where(x => x.Ten.Contains(searchNhaCungCap, StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
                case "donggoi":
                    filteredDongGoi = dongGoiList.Where(x => x.Ten.Contains(searchDongGoi, StringComparison.OrdinalIgnoreCase)).ToList();
                    break;
            }
        }
        /// <summary>
        /// Opens the child in add mode. It leaves id, itemname and itemmota as they are, which
        /// after Close means an empty name and description.
        /// </summary>
        void Them(string tab, string action)
        {
            showModal = true;
            currentTab = tab;
            currentAction = action;
        }
        /// <summary>
        /// Copies the clicked row's values into the fields that are passed to ThemDanhMuc on the
        /// next render.
        /// </summary>
        void EditItem(string tab, string action, Guid itemid, string tendanhmuc, string mota)
        {
            id = itemid;
            itemname = tendanhmuc;
            itemmota = mota;    
            showModal = true;
            currentTab = tab;
            currentAction = action;

        }
        /// <summary>
        /// Called by the child's OnClose. The re-render that follows sends showModal false and the
        /// cleared text.
        /// </summary>
        async Task Close()
        {
            showModal = false;
           
            itemmota = "";
            itemname = "";
        }
        /// <summary>
        /// Called by the child's OnLoad. It refetches only the current tab, the one the child was
        /// opened for.
        /// </summary>
        async Task Load()
        {
            await LoadData(currentTab);
        }

        /// <summary>
        /// currentTab starts as "theloai", so only that tab's list is loaded when the page opens.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData(currentTab);
        }
    }
}
