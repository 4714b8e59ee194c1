/*
 * Builds a sales statistics page. On initialization it loads all invoices, invoice lines and dish
 * detail entries through the injected services, then computes every figure in memory from those
 * three lists. CalculateStatsForPeriod runs for today, this week, this month and this year, and
 * again for each preceding period. CalculatePercentageChange turns each current/previous pair into
 * a signed percentage string. Today's invoices are also bucketed by status into integer
 * percentages that become the pie segments drawn by BuildPieGradient. FilterData rebuilds the
 * best-seller list for the active filter, and two independent pagers split that list and a
 * per-dish summary into pages.
 */
using API.Models;
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Components.Pages.ThongKe
{
    public partial class ThongKe : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; }
		[Inject] private NavigationManager manager { get; set; }

        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }

		[Inject] private IApiService apiService { get; set; }

        /// <summary>
        /// Filled once in OnInitializedAsync and never refetched; later filter changes recompute
        /// from these in-memory lists.
        /// </summary>
        private List<HoaDon> hoaDons = new();
        private List<HoaDonChiTiet> hoaDonChiTiets = new();
        /// <summary>
        /// Can hold several entries with the same MonAnId. Both the per-dish grouping and the
        /// best-seller join have to allow for that.
        /// </summary>
        private List<ChiTietMonAnDTO> chitietmonAns = new();

        /// <summary>
        /// Today's figures, written through the out parameters of CalculateStatsForPeriod. The
        /// week, month and year groups below follow the same pattern with their own date ranges.
        /// </summary>
        private decimal TongSoTienHomNay;
        private int SoLuongSanPhamHomNay;
        private int DonThanhCongHomNay;
        private int DonHangHuyHomNay;
        private int DonTraHomNay;

        private decimal TongSoTienTuanNay;
        private int SoLuongSanPhamTuanNay;
        private int DonThanhCongTuanNay;
        private int DonHangHuyTuanNay;
        private int DonTraTuanNay;

        private decimal TongSoTienThangNay;
        private int SoLuongSanPhamThangNay;
        private int DonThanhCongThangNay;
        private int DonHangHuyThangNay;
        private int DonTraThangNay;

        private decimal TongSoTienNamNay;
        private int SoLuongSanPhamNamNay;
        private int DonThanhCongNamNay;
        private int DonHangHuyNamNay;
        private int DonTraNamNay;

        // Thống kê theo ngày hiện tại
        private string PercentDoanhThuHomNay { get; set; } = "0%";
        /// <summary>
        /// Each percent string stays "0%" until initialization replaces it. Its leading + or -
        /// later picks the CSS class in GetPercentageCssClass.
        /// </summary>
        private string PercentDonHangHomNay { get; set; } = "0%";
        private string PercentSanPhamHomNay { get; set; } = "0%";

        // Thống kê theo tuần hiện tại
        private string PercentDoanhThuTuanNay { get; set; } = "0%";
        private string PercentDonHangTuanNay { get; set; } = "0%";
        private string PercentSanPhamTuanNay { get; set; } = "0%";

        // Thống kê theo tháng hiện tại
        private string PercentDoanhThuThangNay { get; set; } = "0%";
        private string PercentDonHangThangNay { get; set; } = "0%";
        private string PercentSanPhamThangNay { get; set; } = "0%";

        // Thống kê theo năm hiện tại
        private string PercentDoanhThuNamNay { get; set; } = "0%";
        private string PercentDonHangNamNay { get; set; } = "0%";
        private string PercentSanPhamNamNay { get; set; } = "0%";

        /// <summary>
        /// Replaced as a whole by FilterData, sorted by quantity sold with the highest first, and
        /// paged by UpdatePaging1.
        /// </summary>
        public List<DanhSachSanPhamBanChay> sanPhamBanChays { get; set; } = new();

        /// <summary>
        /// Must equal one of the case labels in FilterData exactly. Any other value falls to the
        /// default single-day range.
        /// </summary>
        private string activeFilter = "NGÀY";
        private List<string> filterOptions = new List<string> { "NGÀY", "TUẦN", "THÁNG", "NĂM", "TÙY CHỈNH" };

        /// <summary>
        /// Read only when the filter is "TÙY CHỈNH". Both ends are truncated to dates there, so the
        /// range covers whole days inclusively.
        /// </summary>
        private DateTime StartDate { get; set; } = DateTime.Now.AddDays(-7);
        private DateTime EndDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Placeholder weights shown until OnInitializedAsync replaces the list with today's
        /// per-status percentages.
        /// </summary>
        private List<ChartSegment> Data = new()
        {
            new ChartSegment { Label = "Hoạt động", Color = "#2ecc71", Value = 35 },
            new ChartSegment { Label = "Tạm dừng", Color = "#f1c40f", Value = 20 },
            new ChartSegment { Label = "Ngưng hoạt động", Color = "#e74c3c", Value = 10 },
            new ChartSegment { Label = "Chưa rõ", Color = "#95a5a6", Value = 5 },
        };
        /// <summary>
        /// One pie slice. Value is a relative weight that BuildPieGradient converts to an angle, so
        /// the values need not add up to 100.
        /// </summary>
        public class ChartSegment
        {
            public string Label { get; set; } = string.Empty;
            public string Color { get; set; } = "#ccc";
            public int Value { get; set; }
        }
        // vi phần 1
        private List<int> PageSizes1 = new() { 5, 10 };
        /// <summary>
        /// Set the size through PageSize1 rather than this field, so the pages are rebuilt; writing
        /// the field directly leaves PagedProducts1 built for the old size.
        /// </summary>
        private int _pageSize1 = 5;

        private int PageSize1
        {
            get => _pageSize1;
            set
            {
                // Assigning the same size does nothing, so re-selecting the current size keeps the
                // current page.
                if (_pageSize1 != value)
                {
                    _pageSize1 = value;
                    UpdatePaging1();
                    // Reset after the rebuild, so any size change returns to the first page
                    // whatever clamp UpdatePaging1 applied.
                    CurrentPage1 = 0;
                }
            }
        }

        private int CurrentPage1 = 0;
        private int TotalPages1 = 0;

        /// <summary>
        /// Precomputed slices of sanPhamBanChays, indexed by CurrentPage1.
        /// </summary>
        private List<List<DanhSachSanPhamBanChay>> PagedProducts1 = new();

        // vi phần 2
        List<DanhSachSanPhamBanChay> monans2 = new();
        /// <summary>
        /// The second pager mirrors the first but pages monans2, the per-dish summary built at
        /// initialization. PageSize2 behaves like PageSize1.
        /// </summary>
        private List<int> PageSizes2 = new() { 5, 10 };
        private int _pageSize2 = 5;

        private int PageSize2
        {
            get => _pageSize2;
            set
            {
                if (_pageSize2 != value)
                {
                    _pageSize2 = value;
                    UpdatePaging2();
                    CurrentPage2 = 0;
                }
            }
        }

       
        private int CurrentPage2 = 0;
        private int TotalPages2 = 0;
        private List<List<DanhSachSanPhamBanChay>> PagedProducts2 = new();
        // phần tính theo %

        private int PercentDaHuy { get; set; } = 0;
        /// <summary>
        /// Integer shares from 0 to 100 of today's invoices in each status, set by
        /// CalculateOrderStatusPercentages and copied into Data. Each share is truncated, so the
        /// total can fall short of 100.
        /// </summary>
        private int PercentChoXacNhan { get; set; } = 0;
        private int PercentChoGiaoHang { get; set; } = 0;
        private int PercentDangVanChuyen { get; set; } = 0;
        private int PercentDaGiaoHang { get; set; } = 0;
        private int PercentDaThanhToan { get; set; } = 0;
        private int PercentChoThanhToan { get; set; } = 0;
        private int PercentHoanThanh { get; set; } = 0;
        private int PercentTraHang { get; set; } = 0;
        /// <summary>
        /// Turns Data into a CSS conic-gradient where each slice spans its share of 360 degrees.
        /// For the initial weights 35, 20, 10 and 5 (total 70), the first slice spans 0 to 180deg.
        /// The second spans 180 to about 282.86deg, printed as 283.
        /// </summary>
        private string BuildPieGradient()
        {
            int total = Data.Sum(x => x.Value);
            // With all weights zero a plain grey fill is returned, which also avoids dividing by
            // zero.
            if (total == 0) return "#ccc";
            var stops = new List<string>();
            double start = 0;

            foreach (var item in Data)
            {
                double percent = (double)item.Value / total;
                // The slice angle is its fraction of the total times 360, added to where the
                // previous slice ended.
                double end = start + (percent * 360);
                stops.Add($"{item.Color} {start:F0}deg {end:F0}deg");
                // start carries the unrounded end, so rounding in the labels never accumulates and
                // the last slice always finishes at 360deg.
                start = end;
            }

            return "conic-gradient(" + string.Join(", ", stops) + ")";
        }

        /// <summary>
        /// Loads the three lists and builds the per-dish summary. It then fills the four
        /// current-period stat groups and compares each with its preceding period. Finally it sets
        /// today's status chart, the best-seller list and both pagers. Each step reads the results
        /// of the ones before it, so the order matters.
        /// </summary>
        protected override async Task OnInitializedAsync()
		{
			try
			{
                hoaDons = await apiService.GetAsync<List<HoaDon>>("HoaDon");
                hoaDonChiTiets = await apiService.GetAsync<List<HoaDonChiTiet>>("HoaDonChiTiet");
                chitietmonAns = await ChiTietMonAnService.GetAll();
                Console.WriteLine($"Loaded {hoaDons.Count} HoaDon records.");
                Console.WriteLine($"Loaded {hoaDonChiTiets.Count} HoaDonChiTiet records.");
                Console.WriteLine($"Loaded {chitietmonAns.Count} ChiTietMonAn records.");
                // Groups dish entries by MonAnId so each dish appears once in the second table,
                // however many entries it has.
                monans2 = chitietmonAns
    .GroupBy(x => x.MonAnId)
    .Select(group =>
    {
        // The first entry supplies image, category and name, with fixed fallback text for nulls.
        // Quantities are summed across the group and the lowest price is kept. For example,
        // entries priced 30 and 25 with quantities 4 and 6 give SoLuong 10 and GiaTien 25.
        var sp = group.First();
        return new DanhSachSanPhamBanChay
        {
            Anh = sp.Anhs?.FirstOrDefault()?.DuongDan ?? "",
            TheLoai = sp.TheLoai ?? "Không rõ",
            TenSanPham = sp.Ten ?? "Chưa rõ tên",
            SoLuong = group.Sum(x => x.Soluong),
            GiaTien = group.Min(x => x.Gia)
        };
    })
    .ToList();

                // Start and end are the same midnight. CalculateStatsForPeriod compares whole
                // dates inclusively, so this covers all of today.
                DateTime startDateDay = DateTime.Now.Date;
                DateTime endDateDay = DateTime.Now.Date;
                CalculateStatsForPeriod(startDateDay, endDateDay,
                   out TongSoTienHomNay, out SoLuongSanPhamHomNay, out DonThanhCongHomNay, out DonHangHuyHomNay, out DonTraHomNay);

                // Tính toán thống kê cho tuần hiện tại
                DateTime startOfWeek = GetStartOfWeek(DateTime.Now);
                // Monday plus six days is Sunday, a seven-day inclusive range.
                DateTime endDateWeek = startOfWeek.AddDays(6);
                CalculateStatsForPeriod(startOfWeek, endDateWeek,
                    out TongSoTienTuanNay, out SoLuongSanPhamTuanNay, out DonThanhCongTuanNay, out DonHangHuyTuanNay, out DonTraTuanNay);

                // Tính toán thống kê cho tháng hiện tại
                DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                // Adding a month to the 1st and stepping back one day lands on the month's last
                // day, whether that is the 28th, 29th, 30th or 31st.
                DateTime endDateMonth = startOfMonth.AddMonths(1).AddDays(-1).Date;
                CalculateStatsForPeriod(startOfMonth, endDateMonth,
                    out TongSoTienThangNay, out SoLuongSanPhamThangNay, out DonThanhCongThangNay, out DonHangHuyThangNay, out DonTraThangNay);

                // Tính toán thống kê cho năm hiện tại
                DateTime startOfYear = new DateTime(DateTime.Now.Year, 1, 1).Date;
                // Whole calendar year; the ranges are inclusive, so December 31 is included.
                DateTime endDateYear = new DateTime(DateTime.Now.Year, 12, 31).Date;
                CalculateStatsForPeriod(startOfYear, endDateYear,
                    out TongSoTienNamNay, out SoLuongSanPhamNamNay, out DonThanhCongNamNay, out DonHangHuyNamNay, out DonTraNamNay);


                // Tính toán phần trăm so với ngày trước
                DateTime CurrentDateTime = DateTime.Now;
                // Yesterday as a single-day range, compared against today's figures.
                DateTime yesterdayDate = CurrentDateTime.Date.AddDays(-1).Date;

                // Cancelled and returned counts are discarded for comparison periods; only
                // revenue, products and completed orders get a percentage.
                CalculateStatsForPeriod(yesterdayDate, yesterdayDate,
                    out decimal tongSoTienHomTruoc, out int soLuongSanPhamHomTruoc, out int donThanhCongHomTruoc, out _, out _);

                decimal currentDaySoTien = TongSoTienHomNay;
                int currentDaySoLuongSanPham = SoLuongSanPhamHomNay;
                int currentDayDonThanhCong = DonThanhCongHomNay;

                // Example: revenue 150 today against 100 yesterday gives "+50%". Revenue 0 against
                // 100 gives "-100%". Any positive value against 0 gives "+100%".
                PercentDoanhThuHomNay = CalculatePercentageChange(currentDaySoTien, tongSoTienHomTruoc);
                PercentDonHangHomNay = CalculatePercentageChange(currentDayDonThanhCong, donThanhCongHomTruoc);
                PercentSanPhamHomNay = CalculatePercentageChange(currentDaySoLuongSanPham, soLuongSanPhamHomTruoc);

                // So sánh tuần: Hiện tại vs Tuần trước (7 ngày trước)
                // Tuần trước tính từ Thứ Hai đến Chủ Nhật của tuần trước
                DateTime startOfPreviousWeek = GetStartOfWeek(DateTime.Now.AddDays(-7));
                // Going back seven days and snapping to Monday gives the previous week's Monday.
                // On a Sunday, seven days back is the previous Sunday, whose Monday is thirteen
                // days before today.
                DateTime endOfPreviousWeek = startOfPreviousWeek.AddDays(6);
                CalculateStatsForPeriod(startOfPreviousWeek, endOfPreviousWeek,
                    out decimal tongSoTienTuanTruoc, out int soLuongSanPhamTuanTruoc, out int donThanhCongTuanTruoc, out _, out _);

                decimal currentWeekSoTien = TongSoTienTuanNay;
                int currentWeekSoLuongSanPham = SoLuongSanPhamTuanNay;
                int currentWeekDonThanhCong = DonThanhCongTuanNay;

                PercentDoanhThuTuanNay = CalculatePercentageChange(currentWeekSoTien, tongSoTienTuanTruoc);
                PercentDonHangTuanNay = CalculatePercentageChange(currentWeekDonThanhCong, donThanhCongTuanTruoc);
                PercentSanPhamTuanNay = CalculatePercentageChange(currentWeekSoLuongSanPham, soLuongSanPhamTuanTruoc);

                // So sánh tháng: Hiện tại vs Tháng trước
                DateTime startOfPreviousMonth = startOfMonth.AddMonths(-1);
                // Same month-end rule as above, applied to the first of the preceding month.
                DateTime endOfPreviousMonth = startOfPreviousMonth.AddMonths(1).AddDays(-1).Date;
                CalculateStatsForPeriod(startOfPreviousMonth, endOfPreviousMonth,
                    out decimal tongSoTienThangTruoc, out int soLuongSanPhamThangTruoc, out int donThanhCongThangTruoc, out _, out _);

                decimal currentMonthSoTien = TongSoTienThangNay;
                int currentMonthSoLuongSanPham = SoLuongSanPhamThangNay;
                int currentMonthDonThanhCong = DonThanhCongThangNay;

                PercentDoanhThuThangNay = CalculatePercentageChange(currentMonthSoTien, tongSoTienThangTruoc);
                PercentDonHangThangNay = CalculatePercentageChange(currentMonthDonThanhCong, donThanhCongThangTruoc);
                PercentSanPhamThangNay = CalculatePercentageChange(currentMonthSoLuongSanPham, soLuongSanPhamThangTruoc);


                // So sánh năm: Hiện tại vs Năm trước
                DateTime startOfPreviousYear = startOfYear.AddYears(-1);
                // Shifting December 31 back a year keeps the previous range a full calendar year.
                DateTime endOfPreviousYear = endDateYear.AddYears(-1);
                CalculateStatsForPeriod(startOfPreviousYear, endOfPreviousYear,
                    out decimal tongSoTienNamTruoc, out int soLuongSanPhamNamTruoc, out int donThanhCongNamTruoc, out _, out _);

                decimal currentYearSoTien = TongSoTienNamNay;
                int currentYearSoLuongSanPham = SoLuongSanPhamNamNay;
                int currentYearDonThanhCong = DonThanhCongNamNay;

                PercentDoanhThuNamNay = CalculatePercentageChange(currentYearSoTien, tongSoTienNamTruoc);
                PercentDonHangNamNay = CalculatePercentageChange(currentYearDonThanhCong, donThanhCongNamTruoc);
                PercentSanPhamNamNay = CalculatePercentageChange(currentYearSoLuongSanPham, soLuongSanPhamNamTruoc);

                // Status shares use today's invoices only, independent of activeFilter.
                DateTime startOfTAll = DateTime.Now.Date;
                DateTime endOfTAll = DateTime.Now.Date;
                CalculateOrderStatusPercentages(startOfTAll, endOfTAll);
                // Rebuilt after the percentages are set, so the pie shows today's status mix in
                // this order and these colours.
                Data = new()
                {
                    new ChartSegment { Label = "Đã huỷ", Color = "#e74c3c", Value = PercentDaHuy },
                    new ChartSegment { Label = "Chờ xác nhận", Color = "#f1c40f", Value = PercentChoXacNhan },
                    new ChartSegment { Label = "Chờ giao hàng", Color = "#8e44ad", Value = PercentChoGiaoHang },
                    new ChartSegment { Label = "Đang vận chuyển", Color = "#3498db", Value = PercentDangVanChuyen },
                    new ChartSegment { Label = "Đã giao hàng", Color = "#1abc9c", Value = PercentDaGiaoHang },
                    new ChartSegment { Label = "Đã thanh toán", Color = "#2ecc71", Value = PercentDaThanhToan },
                    new ChartSegment { Label = "Chờ thanh toán", Color = "#95a5a6", Value = PercentChoThanhToan },
                    new ChartSegment { Label = "Hoàn thành", Color = "#27ae60", Value = PercentHoanThanh },
                   new ChartSegment { Label = "Trả hàng", Color = "#16a085", Value = PercentTraHang }
                };

                // Needs the loaded lists and uses activeFilter, which starts as the single-day
                // filter. It also pages sanPhamBanChays.
                await FilterData();

                UpdatePaging1();
                // monans2 is paged only here, because nothing else rebuilds it.
                UpdatePaging2();

                StateHasChanged();
            }
			catch (Exception ex)
			{
				// The error is logged and rethrown, so a failed initialization still propagates.
				Console.WriteLine($"An error occurred during component initialization: {ex.Message}");
				throw;
			}

		}

		/// <summary>
		/// Computes one period's figures over invoices whose creation date falls inclusively in the
		/// range. Callers pass midnight dates: a start with a time of day would exclude its own
		/// day, because only NgayTao.Date is compared. Status text is lowercased before each
		/// comparison, so case does not matter.
		/// </summary>
		private void CalculateStatsForPeriod(DateTime startDate, DateTime endDate,
	out decimal totalMoney, out int totalProducts, out int successfulOrders,
	out int cancelledOrders, out int returnedOrders)
        {
            // Revenue sums TongTienSauKhiGiam over invoices in any of three statuses: "đã giao",
            // "đã thanh toán" and "hoàn thành".
            totalMoney = hoaDons
                .Where(hd => hd.NgayTao.Date >= startDate && hd.NgayTao.Date <= endDate &&
                             (hd.TrangThai.ToLower() == "đã giao" || hd.TrangThai.ToLower() == "đã thanh toán" || hd.TrangThai.ToLower() == "hoàn thành"))
                .Sum(hd => (decimal)hd.TongTienSauKhiGiam);

            // Products sold sums Soluong over lines with TrangThai true that belong to "hoàn
            // thành" invoices. Lines of invoices in other statuses add nothing here.
            totalProducts = hoaDons
                .Join(hoaDonChiTiets,
                      hoaDon => hoaDon.Id,
                      hoaDonChiTiet => hoaDonChiTiet.HoaDonId,
                      (hoaDon, hoaDonChiTiet) => new
                      {
                          hoaDon.NgayTao,
                          hoaDonChiTiet.Soluong,
                          hoaDon.TrangThai,
                          TTHoaDonct = hoaDonChiTiet.TrangThai
                      })
                .Where(x => x.NgayTao.Date >= startDate && x.NgayTao.Date <= endDate &&
                            x.TrangThai.ToLower() == "hoàn thành" && x.TTHoaDonct == true)
                .Sum(x => x.Soluong);

            // Counts whole invoices in "hoàn thành" status, not lines.
            successfulOrders = hoaDons
                .Count(hd => hd.NgayTao.Date >= startDate && hd.NgayTao.Date <= endDate && hd.TrangThai.ToLower() == "hoàn thành");

            cancelledOrders = hoaDons
                .Count(hd => hd.NgayTao.Date >= startDate && hd.NgayTao.Date <= endDate && hd.TrangThai.ToLower() == "đã hủy");

            // Counts lines, not invoices. A "hoàn thành" invoice with two lines whose TrangThai is
            // false adds 2.
            returnedOrders = hoaDons
                .Join(hoaDonChiTiets,
                      hoaDon => hoaDon.Id,
                      hoaDonChiTiet => hoaDonChiTiet.HoaDonId,
                      (hoaDon, hoaDonChiTiet) => new
                      {
                          hoaDon.NgayTao,
                          hoaDon.TrangThai,
                          TTHoaDonct = hoaDonChiTiet.TrangThai
                      })
                .Count(x => x.NgayTao.Date >= startDate && x.NgayTao.Date <= endDate &&
                             x.TrangThai.ToLower() == "hoàn thành" && x.TTHoaDonct == false);
        }

        /// <summary>
        /// Picks the inclusive date range for activeFilter, then rebuilds sanPhamBanChays from
        /// completed invoices in that range. The week, month and year cases reuse the same range
        /// rules as OnInitializedAsync.
        /// </summary>
        private async Task FilterData()
        {
            DateTime startDateFilter, endDateFilter;

            switch (activeFilter)
            {
                case "NGÀY":
                    startDateFilter = DateTime.Now.Date;
                    endDateFilter = DateTime.Now.Date;
                    break;
                case "TUẦN":
                    startDateFilter = GetStartOfWeek(DateTime.Now);
                    endDateFilter = startDateFilter.AddDays(6); // Thêm 6 ngày để có đủ 7 ngày trong tuần
                    break;
                case "THÁNG":
                    startDateFilter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                    endDateFilter = startDateFilter.AddMonths(1).AddDays(-1).Date;
                    break;
                case "NĂM":
                    startDateFilter = new DateTime(DateTime.Now.Year, 1, 1).Date;
                    endDateFilter = new DateTime(DateTime.Now.Year, 12, 31).Date;
                    break;
                case "TÙY CHỈNH":
                    startDateFilter = StartDate.Date;
                    endDateFilter = EndDate.Date;
                    break;
                default: // Mặc định là NGÀY
                    startDateFilter = DateTime.Now.Date;
                    endDateFilter = DateTime.Now.Date;
                    break;
            }

            // Each invoice line is joined to every dish entry with its MonAnId, so one line can
            // appear several times; DistinctBy on the line object keeps each line once before
            // summing. A line with Soluong 2 and ThanhTien 50 matched to three entries yields
            // three rows but contributes SoLuong 2 and GiaTien 100. Rows are grouped by dish name,
            // and categories are merged as distinct values joined with ", ".
            sanPhamBanChays = hoaDons.Join(hoaDonChiTiets,
                                          hd => hd.Id,
                                          hdct => hdct.HoaDonId,
                                          (hd, hdct) => new { hd, hdct })
                                     .Join(chitietmonAns,
                                          join => join.hdct.MonAnId,
                                          ma => ma.MonAnId,
                                          (join, ma) => new { join, ma })
                                     .Where(e => e.join.hd.NgayTao.Date >= startDateFilter &&
                                                 e.join.hd.NgayTao.Date <= endDateFilter &&
                                                 e.join.hd.TrangThai.ToLower() == "hoàn thành" &&
                                                 e.join.hdct.TrangThai == true)
                                     .Select(e => new
                                     {
                                         e.ma.Ten,
                                         DuongDanAnh = e.ma.Anhs.FirstOrDefault()?.DuongDan ?? "",
                                         Gia = e.join.hdct.ThanhTien, 
                                         kc = e.ma.TheLoai,           
                                         SoLuong = e.join.hdct.Soluong,
                                         Dong = e.join.hdct
                                     })
                                     .GroupBy(x => x.Ten)
                                     .Select(g => new DanhSachSanPhamBanChay
                                     {
                                         TenSanPham = g.Key,
                                         Anh = g.First().DuongDanAnh,
                                         GiaTien = g.DistinctBy(x => x.Dong).Sum(x => x.Gia * x.SoLuong),
                                         TheLoai = string.Join(", ", g.Select(x => x.kc).Distinct()),
                                         SoLuong = g.DistinctBy(x => x.Dong).Sum(x => x.SoLuong)
                                     })
                                     .OrderByDescending(x => x.SoLuong)
                                     .ToList();

            // Only the first pager depends on the filter, so only it is rebuilt.
            UpdatePaging1();
        }

        /// <summary>
        /// Recomputes for the chosen filter and forces a re-render, since the call may not come
        /// from a UI event.
        /// </summary>
        private async Task SetActiveFilter(string filter)
        {
            activeFilter = filter;
            await FilterData();
            Console.WriteLine(activeFilter);
            StateHasChanged();
        }

        /// <summary>
        /// Recomputes with whatever filter is active, so StartDate and EndDate take effect only
        /// while "TÙY CHỈNH" is selected.
        /// </summary>
        private async Task ApplyCustomFilter()
        {
            await FilterData();
            StateHasChanged();
        }

        /// <summary>
        /// Steps back to Monday at midnight. Sunday has DayOfWeek 0, giving (7 + (0 - 1)) % 7 = 6
        /// days back. Wednesday gives (7 + 2) % 7 = 2, and Monday gives 0.
        /// </summary>
        private DateTime GetStartOfWeek(DateTime date)
        {
            int diff = (7 + (date.DayOfWeek - DayOfWeek.Monday)) % 7;
            return date.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Returns the signed relative change from previousValue to currentValue as text. A zero
        /// previous value returns "+100%" when current is positive and "0%" otherwise.
        /// </summary>
        private string CalculatePercentageChange(decimal currentValue, decimal previousValue)
        {
            if (previousValue == 0)
            {
                return currentValue > 0 ? "+100%" : "0%";
            }

            // Example: current 80 against previous 100 gives (80 - 100) / 100 * 100 = -20.
            decimal change = ((currentValue - previousValue) / previousValue) * 100;
            // The three-section format puts + on gains and - on losses, shows at most two decimals
            // and prints an exact zero as "0". So 33.333 becomes "+33.33" and 0.5 becomes "+.5".
            return $"{change:+#.##;-#.##;0}%";
        }

        /// <summary>
        /// Counts are widened to decimal so the integer overload shares the same rules and
        /// formatting.
        /// </summary>
        private string CalculatePercentageChange(int currentValue, int previousValue)
        {
            return CalculatePercentageChange((decimal)currentValue, (decimal)previousValue);
        }

        /// <summary>
        /// Relies on the sign prefix written by CalculatePercentageChange. "0%" starts with neither
        /// sign, so it gets no class.
        /// </summary>
        private string GetPercentageCssClass(string percentage)
        {
            if (percentage.StartsWith("+"))
                return "up";
            else if (percentage.StartsWith("-"))
                return "down";
            return "";
        }
        /// <summary>
        /// Filters invoices to the inclusive date range once, then counts each status with
        /// lowercase comparisons. Each count is divided by the range's invoice total.
        /// </summary>
        private void CalculateOrderStatusPercentages(DateTime startDate, DateTime endDate)
        {
            var hoaDonsInPeriod = hoaDons.Where(hd => hd.NgayTao.Date >= startDate && hd.NgayTao.Date <= endDate).ToList();
            int totalOrders = hoaDonsInPeriod.Count;

            // With no invoices every share is zero, which avoids dividing by zero;
            // BuildPieGradient then falls back to grey.
            if (totalOrders == 0)
            {
                PercentDaHuy = 0;
                PercentChoXacNhan = 0;
                PercentChoGiaoHang = 0;
                PercentDangVanChuyen = 0;
                PercentDaGiaoHang = 0;
                PercentDaThanhToan = 0;
                PercentChoThanhToan = 0;
                PercentHoanThanh = 0;
                PercentTraHang = 0;
                return;
            }

            int daHuy = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "đã hủy");
            int choXacNhan = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "chờ xác nhận");
            int choGiaoHang = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "chờ giao hàng");
            int dangVanChuyen = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "đang vận chuyển");
            int daGiaoHang = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "đã giao");
            int daThanhToan = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "đã thanh toán");
            int choThanhToan = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "chờ thanh toán");
            int hoanThanh = hoaDonsInPeriod.Count(hd => hd.TrangThai.ToLower() == "hoàn thành");
            // Counts invoices in "đã thanh toán" status that have at least one line with TrangThai
            // false. Such invoices are also counted in daThanhToan.
            int traHang = hoaDonsInPeriod.Where(hd => hd.TrangThai.ToLower() == "đã thanh toán" &&
                                                      hoaDonChiTiets.Any(hdct => hdct.HoaDonId == hd.Id && hdct.TrangThai == false))
                                         .Count();

            // Integer division truncates: 3 cancelled out of 7 gives 300 / 7 = 42.
            PercentDaHuy = (daHuy * 100) / totalOrders;
            PercentChoXacNhan = (choXacNhan * 100) / totalOrders;
            PercentChoGiaoHang = (choGiaoHang * 100) / totalOrders;
            PercentDangVanChuyen = (dangVanChuyen * 100) / totalOrders;
            PercentDaGiaoHang = (daGiaoHang * 100) / totalOrders;
            PercentDaThanhToan = (daThanhToan * 100) / totalOrders;
            PercentChoThanhToan = (choThanhToan * 100) / totalOrders;
            PercentHoanThanh = (hoanThanh * 100) / totalOrders;
            PercentTraHang = (traHang * 100) / totalOrders;

        }

        // Phương thức cập nhật phân trang
        private void UpdatePaging1()
        {
            // Twelve items at five per page gives ceil(2.4) = 3 pages, holding 5, 5 and 2. An
            // empty list gives zero pages.
            TotalPages1 = (int)Math.Ceiling((double)sanPhamBanChays.Count / PageSize1);
            PagedProducts1 = new List<List<DanhSachSanPhamBanChay>>();

            for (int i = 0; i < TotalPages1; i++)
            {
                var page = sanPhamBanChays.Skip(i * PageSize1).Take(PageSize1).ToList();
                PagedProducts1.Add(page);
            }

            // Đảm bảo CurrentPage1 nằm trong phạm vi hợp lệ
            if (CurrentPage1 >= TotalPages1 && TotalPages1 > 0)
            {
                // Keeps the current page valid when the list shrinks, for example after a narrower
                // filter.
                CurrentPage1 = TotalPages1 - 1;
            }
            else if (TotalPages1 == 0)
            {
                CurrentPage1 = 0;
            }
        }

        private void SetPage1(int page)
        {
            // Out-of-range requests are ignored, leaving the current page unchanged.
            if (page >= 0 && page < TotalPages1)
            {
                CurrentPage1 = page;
            }
        }

        // ở phần 2
        private void UpdatePaging2()
        {
            // Same paging rules as UpdatePaging1, applied to monans2 and the second pager's
            // fields.
            TotalPages2 = (int)Math.Ceiling((double)monans2.Count / PageSize2);
            PagedProducts2 = new List<List<DanhSachSanPhamBanChay>>();

            for (int i = 0; i < TotalPages2; i++)
            {
                var page = monans2.Skip(i * PageSize2).Take(PageSize2).ToList();
                PagedProducts2.Add(page);
            }

            // Đảm bảo CurrentPage2 nằm trong phạm vi hợp lệ
            if (CurrentPage2 >= TotalPages2 && TotalPages2 > 0)
            {
                CurrentPage2 = TotalPages2 - 1;
            }
            else if (TotalPages2 == 0)
            {
                CurrentPage2 = 0;
            }
        }

        /// <summary>
        /// Same bounds check as SetPage1, against the second pager's page count.
        /// </summary>
        private void SetPage2(int page)
        {
            if (page >= 0 && page < TotalPages2)
            {
                CurrentPage2 = page;
            }
        }
    }
}
