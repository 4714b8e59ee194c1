/*
 * Renders the BanHang page against the stub API and checks the DiaChi entries offered for a chosen
 * KhachHang. Each test posts NguoiDung and then KhachHang records, goes through Open, and then
 * reads the rendered items.
 */
using API.Models;
using Bunit;
using BanHangPage = Admin.Components.Pages.BanHang.BanHang;

namespace Admin.Tests
{
    // A customer's delivery address picked on the sales page
    public class BanHangTests : AdminTestContext
    {
        /// <summary>
        /// NguoiDung is posted without an Id, so the stub replaces the empty Guid with a new one;
        /// the returned copy supplies that id as NguoiDungId.
        /// </summary>
        private async Task<KhachHang> PostKhachHang(string ten)
        {
            var nguoiDung = await Post("NguoiDung", new NguoiDung { Ho = "Le", Ten = ten });
            return await Post("KhachHang", new KhachHang { NguoiDungId = nguoiDung.Id, TrangThai = true });
        }

        private static async Task Open(IRenderedComponent<BanHangPage> page, KhachHang khachHang)
        {
            // Options load asynchronously, so this waits until the customer's id is in the select
            // before choosing it.
            page.WaitForAssertion(() => Assert.Contains(khachHang.Id.ToString(), page.Find("select").InnerHtml));
            await page.InvokeAsync(() => page.Find("select").Change(khachHang.Id.ToString()));
            await page.InvokeAsync(() => page.Find(".btn-primary").Click());
        }

        [Fact]
        public async Task The_chosen_address_shows_on_the_page()
        {
            var ba = await PostKhachHang("Ba");
            var cuong = await PostKhachHang("Cuong");
            await Post("DiaChi", new DiaChi { KhachHangId = ba.Id, Tinh = "Đà Nẵng", DiaChiCuThe = "1 Bạch Đằng", TrangThai = true });
            await Post("DiaChi", new DiaChi { KhachHangId = ba.Id, Tinh = "Huế", DiaChiCuThe = "2 Lê Lợi" });
            await Post("DiaChi", new DiaChi { KhachHangId = cuong.Id, Tinh = "Hà Nội", DiaChiCuThe = "3 Hàng Bạc" });
            var page = Render<BanHangPage>();

            await Open(page, ba);
            // The street text is removed so the comparison sees only the icon, the Tinh and the
            // extra label that only the TrangThai address shows; the third DiaChi, which belongs
            // to the other KhachHang, must not be listed.
            page.WaitForAssertion(() => Assert.Equal(new[] { "🏠Đà NẵngMặc định", "📍Huế" },
                page.FindAll(".address-select-item").Select(e => e.TextContent.Replace("1 Bạch Đằng", "").Replace("2 Lê Lợi", ""))));
            // Index 1 is the second address, the one posted without TrangThai.
            await page.InvokeAsync(() => page.FindAll(".address-select-item")[1].Click());

            page.WaitForAssertion(() => Assert.Equal("Giao đến: 2 Lê Lợi, Huế", page.Find(".dia-chi-da-chon").TextContent));
            // Picking an address also closes the selection box.
            Assert.Empty(page.FindAll(".address-select-box"));
        }

        [Fact]
        public async Task A_customer_without_addresses_is_told_so()
        {
            var ba = await PostKhachHang("Ba");
            var page = Render<BanHangPage>();

            await Open(page, ba);

            page.WaitForAssertion(() => Assert.Equal("Khách hàng chưa có địa chỉ", page.Find(".address-select-list").TextContent));
            await page.InvokeAsync(() => page.Find(".close-address-select").Click());
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".address-select-box")));
        }
    }
}
