using Admin.Components.Pages.QuanLySanPham;
using API.Models;
using Bunit;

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

            page.WaitForAssertion(() =>
                Assert.Equal(new[] { "Phở bò", "Trà đá" }, page.FindAll(".product-title").Select(e => e.TextContent)));
        }
    }
}
