/*
 * Renders the product list page over dishes posted to the API and checks the cards, the four
 * counters, search, paging by six and the navigation buttons. Data is posted before Render, and
 * the first check of each test waits with WaitForAssertion, because the cards only fill after the
 * API answers. Later checks click counters, type search terms or turn pages inside InvokeAsync and
 * read the cards again. The cards appear in the order the dishes were posted.
 */
using Admin.Components.Pages.QuanLySanPham;
using API.Models;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Admin.Tests
{
    public class QuanLySanPhamTests : AdminTestContext
    {
        [Fact]
        public async Task Lists_the_dishes_the_api_holds()
        {
            await Post("MonAn", new MonAn { Id = "phobo", Ten = "Phở bò", TrangThai = true });
            await Post("MonAn", new MonAn { Id = "trada", Ten = "Trà đá", TrangThai = true });

            var page = Render<QuanLySanPham>();

            // Titles are compared in post order, so the page keeps the order the API returns them
            // in.
            page.WaitForAssertion(() =>
                Assert.Equal(new[] { "Phở bò", "Trà đá" }, page.FindAll(".product-title").Select(e => e.TextContent)));
            LinkedStylesheetsExist(page);
        }

        [Fact]
        public async Task Card_shows_the_first_detail_and_its_brand()
        {
            // Only the brand of the four posted lists is used; its Id ties the detail to it.
            var (_, thuongHieu, _, _) = await PostDanhMuc();
            await Post("MonAn", new MonAn { Id = "phobo", Ten = "Phở bò", TrangThai = true, HanSuDung = new DateTime(2030, 5, 1) });
            await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "phobo", ThuongHieuId = thuongHieu.Id, Soluong = 12 });

            var page = Render<QuanLySanPham>();

            // A card's four detail spans are the dish Id, the expiry date as dd/MM/yyyy, the
            // detail quantity prefixed with "SL: " and the brand name of the dish's first detail.
            page.WaitForAssertion(() => Assert.Equal(new[] { "phobo", "01/05/2030", "SL: 12", "Bếp Việt" },
                page.FindAll(".product-card .detail-item span").Select(e => e.TextContent)));
        }

        [Fact]
        public async Task Search_and_status_cards_filter_the_dishes()
        {
            // Three states: on sale, stopped through TrangThai false, and on sale but expired
            // since yesterday.
            await Post("MonAn", new MonAn { Id = "phobo", Ten = "Phở bò", TrangThai = true });
            await Post("MonAn", new MonAn { Id = "comtam", Ten = "Cơm tấm", Mota = "sườn nướng", TrangThai = false });
            await Post("MonAn", new MonAn { Id = "banhmi", Ten = "Bánh mì", TrangThai = true, HanSuDung = DateTime.Now.AddDays(-1) });
            var page = Render<QuanLySanPham>();
            page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".product-card").Count));

            // The first counter is the total of 3, and each of the other three counts one dish;
            // the card labels then show that an expired dish is labelled expired even though its
            // TrangThai is true.
            Assert.Equal(new[] { "3", "1", "1", "1" }, page.FindAll(".stat-card h3").Select(e => e.TextContent));
            Assert.Equal(new[] { "Đang bán", "Ngừng bán", "Hết hạn" }, page.FindAll(".product-status").Select(e => e.TextContent));

            // Clicking a counter filters the cards, and the total counter restores all of them
            // before the search checks.
            await page.InvokeAsync(() => page.Find(".stat-card.expired").Click());
            page.WaitForAssertion(() => Assert.Equal("Bánh mì", page.Find(".product-title").TextContent));
            await page.InvokeAsync(() => page.Find(".stat-card.inactive").Click());
            page.WaitForAssertion(() => Assert.Equal("Cơm tấm", page.Find(".product-title").TextContent));
            await page.InvokeAsync(() => page.Find(".stat-card.total").Click());

            // "SƯỜN" finds Cơm tấm through its Mota "sườn nướng", so the search ignores case and
            // reads descriptions; "phobo" then matches Phở bò by its Id.
            await page.InvokeAsync(() => page.Find(".search-box input").Input("SƯỜN"));
            page.WaitForAssertion(() => Assert.Equal("Cơm tấm", page.Find(".product-title").TextContent));
            await page.InvokeAsync(() => page.Find(".search-box input").Input("phobo"));
            page.WaitForAssertion(() => Assert.Equal("Phở bò", page.Find(".product-title").TextContent));
            // A term that matches nothing shows the empty message in place of cards.
            await page.InvokeAsync(() => page.Find(".search-box input").Input("không có"));
            Assert.Contains("Không tìm thấy sản phẩm", page.Markup);
        }

        [Fact]
        public async Task Dishes_come_in_pages_of_six()
        {
            // Seven dishes fill a page of six and leave Món 7 for the second page.
            for (var i = 1; i <= 7; i++)
            {
                await Post("MonAn", new MonAn { Id = $"mon{i}", Ten = $"Món {i}", TrangThai = true });
            }
            var page = Render<QuanLySanPham>();
            page.WaitForAssertion(() => Assert.Equal(6, page.FindAll(".product-card").Count));

            // The third pagination button leads to the page holding only Món 7. There, the last
            // pagination button is disabled because no later page exists.
            await page.InvokeAsync(() => page.FindAll(".pagination button")[2].Click());

            page.WaitForAssertion(() => Assert.Equal("Món 7", page.Find(".product-title").TextContent));
            Assert.True(page.FindAll(".pagination button").Last().HasAttribute("disabled"));
        }

        [Fact]
        public async Task Add_and_view_go_to_their_pages()
        {
            await Post("MonAn", new MonAn { Id = "phobo", Ten = "Phở bò", TrangThai = true });
            // The test services' NavigationManager records the Uri that each button navigates to.
            var nav = Services.GetRequiredService<NavigationManager>();
            var page = Render<QuanLySanPham>();
            page.WaitForAssertion(() => page.Find(".btn-view"));

            await page.InvokeAsync(() => page.Find(".btn-view").Click());
            // The view button goes to /mon-an/ followed by the dish Id; the add button, checked
            // next, goes to /them-mon-an.
            page.WaitForAssertion(() => Assert.EndsWith("/mon-an/phobo", nav.Uri));
            await page.InvokeAsync(() => page.Find(".add-btn").Click());
            page.WaitForAssertion(() => Assert.EndsWith("/them-mon-an", nav.Uri));
        }
    }
}
