/*
 * Drives the category page through bUnit and checks that each tab lists, searches, adds and edits
 * its own items and rejects an empty name. Each test renders the page, switches tabs by clicking
 * the .tab elements by index and reads the rows through Names. Index 0 is the default tab, and the
 * expected names show 1 as brands, 2 as suppliers and 3 as packings. Lists fill after the API
 * answers, so the first read after a render or a tab switch waits with WaitForAssertion.
 */
using Admin.Components.Pages.QuanLySanPham;
using API.Models;
using Bunit;

namespace Admin.Tests
{
    // The four tabs of categories, brands, suppliers and packings
    public class QuanLyDanhMucTests : AdminTestContext
    {
        /// <summary>
        /// Only the tab content carrying the active class is read, so rows of hidden tabs never mix
        /// in; each row's name is its strong element.
        /// </summary>
        private static string[] Names(IRenderedComponent<QuanLyDanhMuc> page) =>
            page.FindAll(".tab-content.active tbody strong").Select(e => e.TextContent).ToArray();

        [Fact]
        public async Task Each_tab_lists_its_own_items()
        {
            // Posts one item to each of the four lists; the names checked below are the category,
            // supplier and packing it creates.
            await PostDanhMuc();
            var page = Render<QuanLyDanhMuc>();
            page.WaitForAssertion(() => Assert.Equal(new[] { "Món chính" }, Names(page)));

            // Clicks run inside InvokeAsync on the renderer's dispatcher, and WaitForAssertion
            // then retries until the new tab's list has rendered.
            await page.InvokeAsync(() => page.FindAll(".tab")[2].Click());
            page.WaitForAssertion(() => Assert.Equal(new[] { "Chợ Lớn" }, Names(page)));
            await page.InvokeAsync(() => page.FindAll(".tab")[3].Click());
            page.WaitForAssertion(() => Assert.Equal(new[] { "Hộp giấy" }, Names(page)));
        }

        [Fact]
        public async Task Search_filters_the_tab_table()
        {
            await Post("ThuongHieu", new ThuongHieu { Ten = "Bếp Việt" });
            await Post("ThuongHieu", new ThuongHieu { Ten = "Nhà Hàng Xanh" });
            var page = Render<QuanLyDanhMuc>();
            await page.InvokeAsync(() => page.FindAll(".tab")[1].Click());
            page.WaitForAssertion(() => Assert.Equal(2, Names(page).Length));

            // Lower-case "xanh" must match "Nhà Hàng Xanh" and drop "Bếp Việt", so the search
            // ignores case; the table is read right after the button click, without waiting.
            await page.InvokeAsync(() => page.Find(".tab-content.active .search-box input").Input("xanh"));
            await page.InvokeAsync(() => page.Find(".tab-content.active .search-box button").Click());

            Assert.Equal(new[] { "Nhà Hàng Xanh" }, Names(page));
        }

        [Fact]
        public async Task Items_are_added_and_edited()
        {
            var page = Render<QuanLyDanhMuc>();
            await page.InvokeAsync(() => page.FindAll(".tab")[3].Click());

            // On the packings tab, the green button of the active tab opens the modal with its
            // single name input.
            await page.InvokeAsync(() => page.Find(".tab-content.active .btn-success").Click());
            LinkedStylesheetsExist(page);
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Túi nilon"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());
            page.WaitForAssertion(() => Assert.Equal(new[] { "Túi nilon" }, Names(page)));

            // The edit button fills the modal with the row's current name, read back through the
            // input's value attribute.
            await page.InvokeAsync(() => page.Find(".tab-content.active .btn-warning").Click());
            Assert.Equal("Túi nilon", page.Find(".modal-box input").GetAttribute("value"));
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Túi giấy"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());

            page.WaitForAssertion(() => Assert.Equal(new[] { "Túi giấy" }, Names(page)));
            // Exactly one packing is stored, carrying the new name, so editing replaces the item
            // instead of adding a second one.
            Assert.Equal("Túi giấy", (await GetList<DongGoi>("DongGoi")).Single().Ten);
        }

        [Fact]
        public async Task An_empty_name_shows_the_error_and_saves_nothing()
        {
            var page = Render<QuanLyDanhMuc>();

            // On the default categories tab, saving without typing a name.
            await page.InvokeAsync(() => page.Find(".tab-content.active .btn-success").Click());
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());

            // The error appears in the same .success-message element used on success and must
            // match exactly, including the lower-case entity name.
            Assert.Equal("❌ Lỗi khi Thêm theloai", page.Find(".modal-box .success-message").TextContent);
            Assert.Empty(await GetList<TheLoai>("TheLoai"));
        }
    }
}
