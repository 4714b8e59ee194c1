/*
 * Posts orders with their lines and dishes with stock, renders the statistics page, and checks its
 * cards, percentage changes, pie chart, date filters and its two paged tables. PostHoaDon posts an
 * order and then one line per tuple, tied together by the returned order Id. PostMonAn posts a
 * dish with one priced detail carrying its stock. Text collapses whitespace so that texts spread
 * across markup compare as one line.
 */
using System.Text.RegularExpressions;
using API.Models;
using Bunit;
using ThongKePage = Admin.Components.Pages.ThongKe.ThongKe;

namespace Admin.Tests
{
    // The statistics page over the orders the API holds
    public class ThongKeTests : AdminTestContext
    {
        private static string Text(AngleSharp.Dom.IElement e) => Regex.Replace(e.TextContent, @"\s+", " ").Trim();

        /// <summary>
        /// Each line gets ThanhTien 1000 whatever its quantity, while tien sets the order's total
        /// after discount.
        /// </summary>
        private async Task PostHoaDon(DateTime ngay, string trangThai, float tien, params (string MonAnId, int Soluong, bool TrangThai)[] dong)
        {
            var hoaDon = await Post("HoaDon", new HoaDon { NgayTao = ngay, TrangThai = trangThai, TongTienSauKhiGiam = tien });
            foreach (var (monAnId, soluong, trangThai2) in dong)
            {
                await Post("HoaDonChiTiet", new HoaDonChiTiet { HoaDonId = hoaDon.Id, MonAnId = monAnId, Soluong = soluong, ThanhTien = 1000, TrangThai = trangThai2 });
            }
        }

        private async Task PostMonAn(string id, int soluong)
        {
            await Post("MonAn", new MonAn { Id = id, Ten = id, TrangThai = true });
            // Soluong is the stock that the second table shows; Gia is fixed at 1000.
            await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = id, Soluong = soluong, Gia = 1000, TrangThai = true });
        }

        [Fact]
        public async Task Cards_changes_and_pie_count_the_orders()
        {
            var homNay = DateTime.Now;
            // Today has 100000 completed, 50000 cancelled and 30000 paid; yesterday has 50000
            // completed.
            await PostHoaDon(homNay, "Hoàn thành", 100000, ("pho", 2, true), ("tra", 1, true), ("tra", 1, false));
            await PostHoaDon(homNay, "Đã hủy", 50000, ("pho", 1, true));
            await PostHoaDon(homNay, "Đã thanh toán", 30000, ("tra", 1, false));
            await PostHoaDon(homNay.AddDays(-1), "Hoàn thành", 50000, ("pho", 4, true));

            var page = Render<ThongKePage>();

            // Today's revenue is 100000 + 30000 = 130000, leaving out the cancelled order, shown
            // with N0 and the ₫ sign.
            page.WaitForAssertion(() => Assert.Equal(130000m.ToString("N0") + " ₫", Text(page.Find(".stat-card.today .stat-value"))));
            Assert.Equal("Sản phẩm 3 | Đơn thành công 1 | Đơn huỷ 1 | Đơn trả 1", Text(page.Find(".stat-card.today .stat-detail")));
            var percents = page.FindAll(".stats-percent");
            // Against yesterday's 50000, (130000 − 50000) / 50000 gives +160%, with the up class.
            Assert.Equal(("+160%", "up"), (percents[0].TextContent, percents[0].ClassList[1]));
            // An unchanged value shows 0% without a sign.
            Assert.Equal("0%", percents[4].TextContent);
            // A fall shows a minus sign and the down class.
            Assert.Equal(("-25%", "down"), (percents[8].TextContent, percents[8].ClassList[1]));
            // Legend entries with (0) are dropped before comparing, leaving four states at 33
            // each.
            Assert.Equal(new[] { "Đã huỷ (33)", "Đã thanh toán (33)", "Hoàn thành (33)", "Trả hàng (33)" },
                page.FindAll(".chart-legend span").Select(Text).Where(t => !t.EndsWith("(0)")));
            // The first slice runs from 0deg to 90deg, a quarter of the circle, matching four
            // equal states.
            Assert.Contains("#e74c3c 0deg 90deg", page.Find(".fake-pie").GetAttribute("style"));
            LinkedStylesheetsExist(page);
        }

        [Fact]
        public async Task Without_orders_today_the_pie_is_still_drawn()
        {
            // Only yesterday has an order, so every count for today is zero.
            await PostHoaDon(DateTime.Now.AddDays(-1), "Hoàn thành", 50000, ("pho", 1, true));

            var page = Render<ThongKePage>();

            page.WaitForAssertion(() => Assert.Contains("Hoàn thành (0)", page.Find(".chart-legend").TextContent));
            // With a zero total, the slice angles must not turn into NaN, which a floating
            // division of zero by zero would give.
            Assert.DoesNotContain("NaN", page.Find(".fake-pie").GetAttribute("style"));
        }

        [Fact]
        public async Task Best_sellers_follow_the_filter_and_both_tables_turn_pages()
        {
            var homNay = DateTime.Now;
            // Dishes M1 to M6 with stock 10 to 60.
            for (var i = 1; i <= 6; i++)
            {
                await PostMonAn($"M{i}", 10 * i);
            }
            // An extra M1 detail with no stock or price, yet the stock table below still has six
            // rows with M1 at 10.
            await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "M1", TrangThai = true });
            // Today one order sells i of each Mi; two days ago another sells 10 of M1.
            await PostHoaDon(homNay, "Hoàn thành", 21000, Enumerable.Range(1, 6).Select(i => ($"M{i}", i, true)).ToArray());
            await PostHoaDon(homNay.AddDays(-2), "Hoàn thành", 10000, ("M1", 10, true));
            var page = Render<ThongKePage>();
            string[] BanChay() => page.FindAll(".product-table")[0].QuerySelectorAll("tbody td:nth-child(2)").Select(e => e.TextContent).ToArray();

            // The default filter counts only today, where M6 sells most; counting all orders, M1
            // would lead with 1 + 10. Pages hold five rows.
            page.WaitForAssertion(() => Assert.Equal(new[] { "M6", "M5", "M4", "M3", "M2" }, BanChay()));
            // The third button of the first table's pager turns to page 2, which holds M1 alone.
            await page.InvokeAsync(() => page.FindAll(".pagination-btns")[0].QuerySelectorAll("button")[2].Click());
            Assert.Equal(new[] { "M1" }, BanChay());
            // Ten rows per page puts all six dishes on one page.
            await page.InvokeAsync(() => page.FindAll(".table-pagination select")[0].Change("10"));
            Assert.Equal(6, BanChay().Length);

            // In the year filter, M1 leads with 1 + 10 = 11 when two days ago is in the same year;
            // otherwise only today counts and M6 leads.
            await page.InvokeAsync(() => page.FindAll(".filter-btn")[3].Click());
            Assert.Equal(homNay.AddDays(-2).Year == homNay.Year ? "M1" : "M6", BanChay()[0]);

            await page.InvokeAsync(() => page.FindAll(".filter-btn")[4].Click());
            // The range from three days ago to yesterday holds only the older order. It shows M1
            // with quantity 10 and revenue 10000, the order's total and not the line's ThanhTien
            // of 1000.
            await page.InvokeAsync(() => page.FindAll(".custom-date-filter input")[0].Change(homNay.AddDays(-3).ToString("yyyy-MM-dd")));
            await page.InvokeAsync(() => page.FindAll(".custom-date-filter input")[1].Change(homNay.AddDays(-1).ToString("yyyy-MM-dd")));
            await page.InvokeAsync(() => page.Find(".custom-date-filter button").Click());
            Assert.Equal(new[] { "M1" }, BanChay());
            Assert.Equal(new[] { "10", 10000m.ToString("N0") + " ₫" },
                page.FindAll(".product-table")[0].QuerySelectorAll("tbody td").Skip(2).Take(2).Select(e => e.TextContent));

            // The stock table is the second .product-table; the date filter does not change it,
            // and it also pages by five.
            string[] TonKho() => page.FindAll(".product-table")[1].QuerySelectorAll("tbody td:nth-child(3)").Select(e => e.TextContent).ToArray();
            Assert.Equal(new[] { "10", "20", "30", "40", "50" }, TonKho());
            // Page 2 of the stock table holds only M6's 60.
            await page.InvokeAsync(() => page.FindAll(".pagination-btns")[1].QuerySelectorAll("button")[2].Click());
            Assert.Equal(new[] { "60" }, TonKho());
        }
    }
}
