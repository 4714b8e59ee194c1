/*
 * Blazor page that loads every MonAn from the API once, then lets the user narrow the list with a
 * text search and a status bucket and page through the result six cards at a time. Data moves
 * through three lists: FilterProducts rebuilds filteredProducts and the status counters from
 * allProducts, resets to page 1 and calls UpdatePagination, which slices paginatedProducts. The
 * search box, the status cards and the page buttons each change one field and then rerun the stage
 * that depends on it, while BuildRenderTree only reads the fields. GetProductStatus is the one
 * rule that both the status filter and the counters use, so they classify products the same way.
 */
using API.Models;
using Admin.Components.Layout;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.QuanLySanPham
{
    /// <summary>
    /// The page is reachable at both the root path and /quanlysanpham, and is rendered inside
    /// MainLayout.
    /// </summary>
    [Microsoft.AspNetCore.Components.Layout(typeof(MainLayout))]
    [Route("/")]
    [Route("/quanlysanpham")]

    public class QuanLySanPham : ComponentBase
    {
        [Inject]
        private NavigationManager nav { get; set; } = default!;

        /// <summary>
        /// LoadProducts is the only caller, and it fetches the whole MonAn list in a single
        /// request.
        /// </summary>
        [Inject] private IApiService apiService { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Full result of the API load; it is replaced only in LoadProducts, and the total card
        /// shows its count directly.
        /// </summary>
        private List<MonAn> allProducts = new List<MonAn>();
        /// <summary>
        /// Products that pass the current search and status filters, rebuilt on every
        /// FilterProducts call.
        /// </summary>
        private List<MonAn> filteredProducts = new List<MonAn>();
        /// <summary>
        /// The slice of filteredProducts for currentPage; this is the only list the grid renders.
        /// </summary>
        private List<MonAn> paginatedProducts = new List<MonAn>();

        /// <summary>
        /// An empty value means no text filter is applied.
        /// </summary>
        private string searchTerm = "";
        private string _statusFilter = "";
        /// <summary>
        /// The setter refilters only when the value actually changes, so clicking the card that is
        /// already selected keeps the current page instead of jumping back to page 1.
        /// </summary>
        private string statusFilter
        {
            get => _statusFilter;
            set
            {
                if (_statusFilter != value)
                {
                    _statusFilter = value;
                    FilterProducts();
                }
            }
        }

        /// <summary>
        /// One-based page index; FilterProducts resets it to 1 after every filter change.
        /// </summary>
        private int currentPage = 1;
        private int itemsPerPage = 6;
        /// <summary>
        /// Becomes 0 when nothing matches, which hides the pagination bar because it is drawn only
        /// when this exceeds 1.
        /// </summary>
        private int totalPages = 1;

        // Statistics
        private int activeCount = 0;
        /// <summary>
        /// These counters are computed over allProducts, not the filtered list, so a search never
        /// changes the numbers on the cards.
        /// </summary>
        private int inactiveCount = 0;
        private int expiredCount = 0;

        /// <summary>
        /// Sequence numbers are fixed constants so the diff can match elements between renders, and
        /// the numbers inside the product loop repeat for every card; add new elements with new
        /// constants rather than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.0.0/css/all.min.css\" rel=\"stylesheet\">\r\n<link href=\"css/QuanLySanPham.css\" rel=\"stylesheet\">\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(3, "Quản lý sản phẩm")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddMarkupContent(6, "<div class=\"header\"><h1><i class=\"fas fa-utensils\"></i> Quản lý Sản phẩm</h1>\r\n        <p>Hệ thống quản lý món ăn và chi tiết sản phẩm</p></div>\r\n\r\n    ");

            // Controls
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "controls");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "search-box");
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "text");
            // Fires on every keystroke, so the grid refilters while the user types rather than
            // waiting for the field to lose focus.
            builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchChanged));
            builder.AddAttribute(14, "placeholder", "Tìm kiếm sản phẩm...");
            builder.AddAttribute(15, "value", BindConverter.FormatValue(searchTerm));
            // The change binder only writes searchTerm back when the input commits and does not
            // refilter; the oninput handler has already done the filtering by then.
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => searchTerm = value), searchTerm));
            // Marks value as updated by the element itself, so rerenders do not overwrite text the
            // user is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n            <i class=\"fas fa-search\"></i>");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "add-btn");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddProduct));
            builder.AddMarkupContent(21, "<i class=\"fas fa-plus\"></i> Thêm sản phẩm\r\n        ");
            builder.CloseElement();
            builder.CloseElement();

            // Statistics cards
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "stats");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "stat-card total");
            // The total card clears the status filter, which through the setter refilters and
            // returns to page 1.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusFilter = ""));
            builder.AddMarkupContent(27, "<i class=\"fas fa-boxes\"></i>\r\n            ");
            builder.OpenElement(28, "h3");
            // Shows the unfiltered product count, unlike the grid below.
            builder.AddContent(29, allProducts.Count);
            builder.CloseElement();
            builder.AddMarkupContent(30, "<p>Tổng sản phẩm</p>");
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "stat-card active");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusFilter = "active"));
            builder.AddMarkupContent(34, "<i class=\"fas fa-check-circle\"></i>\r\n            ");
            builder.OpenElement(35, "h3");
            builder.AddContent(36, activeCount);
            builder.CloseElement();
            builder.AddMarkupContent(37, "<p>Đang hoạt động</p>");
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "stat-card inactive");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusFilter = "inactive"));
            builder.AddMarkupContent(41, "<i class=\"fas fa-times-circle\"></i>\r\n            ");
            builder.OpenElement(42, "h3");
            builder.AddContent(43, inactiveCount);
            builder.CloseElement();
            builder.AddMarkupContent(44, "<p>Không hoạt động</p>");
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "stat-card expired");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusFilter = "expired"));
            builder.AddMarkupContent(48, "<i class=\"fas fa-exclamation-triangle\"></i>\r\n            ");
            builder.OpenElement(49, "h3");
            builder.AddContent(50, expiredCount);
            builder.CloseElement();
            builder.AddMarkupContent(51, "<p>Hết hạn</p>");
            builder.CloseElement();

            builder.CloseElement();

            // Product grid
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "products-grid");
            // When the current page has no items, which includes before the load finishes and when
            // filters match nothing, a single empty-state block is drawn instead of cards.
            if (allProducts != null && paginatedProducts.Any())
            {
                foreach (var product in paginatedProducts)
                {
                    // The status is computed again per card at render time, so a product whose
                    // HanSuDung passes while the page is open shows as expired on the next render.
                    var status = GetProductStatus(product);
                    var statusClass = "status-" + status;
                    // Only the first detail row feeds the quantity and brand shown; a product with
                    // no details shows 0 and a fallback label.
                    var detail = product.ChiTietMonAns?.FirstOrDefault();

                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "product-card");

                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "product-image");
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "product-status " + statusClass);
                    builder.AddContent(60, GetStatusText(status));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "product-info");
                    builder.OpenElement(63, "h3");
                    builder.AddAttribute(64, "class", "product-title");
                    builder.AddContent(65, product.Ten);
                    builder.CloseElement();

                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "product-details");

                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "detail-item");
                    builder.AddMarkupContent(70, "<i class=\"fas fa-tag\"></i>\r\n                                ");
                    builder.OpenElement(71, "span");
                    builder.AddContent(72, product.Id);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "detail-item");
                    builder.AddMarkupContent(75, "<i class=\"fas fa-calendar\"></i>\r\n                                ");
                    builder.OpenElement(76, "span");
                    // The "/" in the custom format is replaced by the current culture's date
                    // separator, and a null HanSuDung shows a fallback text.
                    builder.AddContent(77, product.HanSuDung?.ToString("dd/MM/yyyy") ?? "Không có");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "detail-item");
                    builder.AddMarkupContent(80, "<i class=\"fas fa-boxes\"></i>\r\n                                ");
                    builder.OpenElement(81, "span");
                    builder.AddContent(82, "SL: ");
                    builder.AddContent(83, detail?.Soluong ?? 0);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "detail-item");
                    builder.AddMarkupContent(86, "<i class=\"fas fa-star\"></i>\r\n                                ");
                    builder.OpenElement(87, "span");
                    builder.AddContent(88, detail?.ThuongHieu?.Ten ?? "Chưa có");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(89, "p");
                    builder.AddAttribute(90, "class", "product-description");
                    builder.AddContent(91, product.Mota ?? "Không có mô tả");
                    builder.CloseElement();

                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "product-actions");
                    builder.OpenElement(94, "button");
                    builder.AddAttribute(95, "class", "action-btn btn-view");
                    // The foreach variable is fresh on each iteration, so each card's button
                    // captures its own product id.
                    builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewProduct(product.Id)));
                    builder.AddMarkupContent(97, "<i class=\"fas fa-eye\"></i> Xem\r\n                            ");
                    builder.CloseElement();
                    builder.OpenElement(98, "button");
                    builder.AddAttribute(99, "class", "action-btn btn-edit");
                    builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditProduct(product.Id)));
                    builder.AddMarkupContent(101, "<i class=\"fas fa-edit\"></i> Sửa\r\n                            ");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(102, "<div class=\"no-products\"><i class=\"fas fa-search\"></i>\r\n                <h3>Không tìm thấy sản phẩm</h3>\r\n                <p>Vui lòng thử lại với từ khóa khác hoặc điều chỉnh bộ lọc</p></div>");
            }
            builder.CloseElement();

            // Pagination
            if (totalPages > 1)
            {
                // Pagination appears only for more than one page; with six or fewer matches there
                // is no bar.
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "pagination");
                builder.OpenElement(105, "button");
                builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage - 1)));
                // A disabled button blocks clicks in the browser, and ChangePage also rejects an
                // out-of-range page, so going below page 1 is blocked twice.
                builder.AddAttribute(107, "disabled", currentPage == 1);
                builder.AddMarkupContent(108, "<i class=\"fas fa-chevron-left\"></i>");
                builder.CloseElement();
                for (int i = 1; i <= totalPages; i++)
                {
                    // The for-loop variable is shared by every iteration, so without this copy
                    // each page button's lambda would see the final value totalPages + 1, which
                    // ChangePage would ignore.
                    int page = i;
                    builder.OpenElement(109, "button");
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(page)));
                    builder.AddAttribute(111, "class", page == currentPage ? "active" : "");
                    builder.AddContent(112, page);
                    builder.CloseElement();
                }
                builder.OpenElement(113, "button");
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage + 1)));
                // When totalPages is 0 this is false, but the bar is not drawn in that case
                // anyway.
                builder.AddAttribute(115, "disabled", currentPage == totalPages);
                builder.AddMarkupContent(116, "<i class=\"fas fa-chevron-right\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Loading must finish before filtering, because FilterProducts reads allProducts; while
        /// the request is pending the first render shows the empty-state block.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadProducts();
            FilterProducts();
        }

        private async Task LoadProducts()
        {
            var response = await apiService.GetAsync<List<MonAn>>("MonAn");
            // A null response becomes an empty list, so later code can count and query allProducts
            // without null checks.
            allProducts = response ?? new List<MonAn>();
        }

        private void FilterProducts()
        {
            // AsQueryable over an in-memory list still runs in memory; it just lets the two
            // optional Where clauses be chained conditionally.
            var filtered = allProducts.AsQueryable();

            // Search filter
            if (!string.IsNullOrEmpty(searchTerm))
            {
                // Case-insensitive substring match on Ten, Id or Mota; for example, the term "ga"
                // matches a Ten containing "Ga" or an Id containing "GA", and a null Mota simply
                // does not match.
                filtered = filtered.Where(p =>
                    p.Ten.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                    p.Id.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                    (p.Mota != null && p.Mota.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                );
            }

            // Status filter
            if (!string.IsNullOrEmpty(statusFilter))
            {
                // The search and status filters combine with AND; the status bucket comes from the
                // same rule the counters use.
                filtered = filtered.Where(p => GetProductStatus(p) == statusFilter);
            }

            // Materialising here fixes the result, so paging later does not rerun the predicates.
            filteredProducts = filtered.ToList();

            // Update statistics
            activeCount = allProducts.Count(p => GetProductStatus(p) == "active");
            // Each counter makes a full pass over allProducts; inactive and expired never overlap
            // because GetProductStatus returns exactly one bucket per product.
            inactiveCount = allProducts.Count(p => GetProductStatus(p) == "inactive");
            expiredCount = allProducts.Count(p => GetProductStatus(p) == "expired");

            // Reset to first page
            currentPage = 1;
            // The reset to page 1 must come before slicing, or a narrower filter could leave
            // currentPage past the last page and show an empty grid.
            UpdatePagination();
            StateHasChanged();
        }

        private void UpdatePagination()
        {
            // Rounds up so a partial last page counts; for example, 13 matches at 6 per page give
            // ceil(2.17) = 3 pages, and 0 matches give 0.
            totalPages = (int)Math.Ceiling((double)filteredProducts.Count / itemsPerPage);

            var startIndex = (currentPage - 1) * itemsPerPage;
            // For page 3 with 13 matches, startIndex is 12, so Skip(12).Take(6) yields the single
            // remaining product.
            paginatedProducts = filteredProducts.Skip(startIndex).Take(itemsPerPage).ToList();
        }


        private async Task OnSearchChanged(ChangeEventArgs e)
        {
            // A null event value is treated as an empty search, which removes the text filter.
            searchTerm = e.Value?.ToString() ?? "";
            FilterProducts();
            StateHasChanged(); 
        }

        private void OnFilterChanged()
        {
            FilterProducts();
            StateHasChanged();
        }

        private void ChangePage(int page)
        {
            // Out-of-range requests, such as page 0 from the previous button or totalPages + 1
            // from the next button, leave the state and page unchanged.
            if (page >= 1 && page <= totalPages)
            {
                currentPage = page;
                UpdatePagination();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Inactive takes precedence: a product with TrangThai false counts as inactive even if its
        /// HanSuDung has also passed.
        /// </summary>
        private string GetProductStatus(MonAn product)
        {
            if (!product.TrangThai)
                return "inactive";

            // Compared against local time down to the moment, so a product expires during the day
            // its HanSuDung falls on, and a null HanSuDung never expires.
            if (product.HanSuDung.HasValue && product.HanSuDung.Value < DateTime.Now)
                return "expired";

            return "active";
        }

        private string GetStatusText(string status)
        {
            // The returned labels are display text only; filtering and CSS classes use the English
            // keys, and any other key shows a fallback label.
            return status switch
            {
                "active" => "Đang bán",
                "inactive" => "Ngừng bán",
                "expired" => "Hết hạn",
                _ => "Không xác định"
            };
        }

        private string FormatCurrency(float amount)
        {
            // "N0" rounds to whole units and adds the current culture's group separators; for
            // example, 25000 becomes "25,000" in an English culture, followed by the currency
            // suffix.
            return amount.ToString("N0") + "đ";
        }
        private async Task AddProduct()
        {
            // With forceLoad false, navigation stays inside the running app instead of reloading
            // the page from the server.
            nav.NavigateTo("/them-mon-an", forceLoad: false);
        }

        private async Task ViewProduct(string id)
        {
            // The product id is inserted into the route path as it is.
            nav.NavigateTo($"/mon-an/{id}", forceLoad: false);
        }

        private async Task EditProduct(string id)
        {
            await JSRuntime.InvokeVoidAsync("alert", $"Chức năng chỉnh sửa sản phẩm {id} sẽ được triển khai");
        }
    }
}
