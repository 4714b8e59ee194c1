/*
 * Fills in the add-dish form and checks what reaches the API: the dish, its merged details and
 * pictures, the generated ids, the error messages, the cap on uploaded files and the reset button.
 * Open posts the four lists, keeps the returned items in fields and waits until their names show
 * in the detail row's selects. Tests then call Type to enter the name, AddDetail to add detail
 * rows and Submit to save, in that order. AddDetail reads the fields, so Open must run first.
 */
using Admin.Components.Pages.QuanLySanPham;
using API.Models;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace Admin.Tests
{
    // A dish added with all its details in one form
    public class ThemMonAnTests : AdminTestContext
    {
        /// <summary>
        /// Set by Open; a test may replace one, as the edit test does with dongGoi, to make the
        /// next detail row differ from the last.
        /// </summary>
        private TheLoai theLoai = null!;
        private ThuongHieu thuongHieu = null!;
        private NhaCungCap nhaCungCap = null!;
        private DongGoi dongGoi = null!;

        private async Task<IRenderedComponent<ThemMonAn>> Open()
        {
            (theLoai, thuongHieu, nhaCungCap, dongGoi) = await PostDanhMuc();
            var page = Render<ThemMonAn>();
            // Hộp giấy appearing in the detail row shows that the select options have loaded, so
            // AddDetail can choose them by Id.
            page.WaitForAssertion(() => Assert.Contains("Hộp giấy", page.Find(".form-inline").TextContent));
            return page;
        }

        private static async Task Type(IRenderedComponent<ThemMonAn> page, string ten)
        {
            // Both an input and a change event are raised with the same text, so the name reaches
            // the page whichever of the two it listens to.
            await page.InvokeAsync(() => page.Find(".form-group input").Input(ten));
            await page.InvokeAsync(() => page.Find(".form-group input").Change(ten));
        }

        private async Task AddDetail(IRenderedComponent<ThemMonAn> page, int soLuong)
        {
            // Values for the row's four selects, in the order category, brand, supplier, packing,
            // matched to the selects by index.
            var ids = new[] { theLoai.Id, thuongHieu.Id, nhaCungCap.Id, dongGoi.Id };
            for (var i = 0; i < ids.Length; i++)
            {
                // Copied so that the lambda captures this pass's index and not the loop variable
                // shared by every pass.
                var index = i;
                await page.InvokeAsync(() => page.FindAll(".form-inline select")[index].Change(ids[index].ToString()));
            }
            await page.InvokeAsync(() => page.Find(".form-inline input[type=number]").Change(soLuong.ToString()));
            // The green button of the form section adds the chosen row to the details table.
            await page.InvokeAsync(() => page.Find(".form-section .btn-success").Click());
        }

        private static Task Submit(IRenderedComponent<ThemMonAn> page) =>
            page.InvokeAsync(() => page.Find(".form-actions .btn-primary").Click());

        [Fact]
        public async Task Saves_the_dish_with_every_detail_and_its_pictures()
        {
            var page = await Open();
            var nav = Services.GetRequiredService<NavigationManager>();

            // Two rows with the same four choices, of 3 and 2, must end up as one saved detail of
            // 5, and the picture uploaded between them ends up on that detail.
            await Type(page, "Bún chả 2");
            await AddDetail(page, 3);
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2 }, "bun.png"));
            page.WaitForAssertion(() => Assert.Contains("bun.png", page.Find(".image-preview").TextContent));
            await AddDetail(page, 2);
            await Submit(page);

            // A successful save navigates to /quanlysanpham.
            page.WaitForAssertion(() => Assert.EndsWith("/quanlysanpham", nav.Uri));
            var monAn = (await GetList<MonAn>("MonAn")).Single();
            // The Id is derived from the typed name and must be bnch2 for "Bún chả 2".
            Assert.Equal(("bnch2", "Bún chả 2"), (monAn.Id, monAn.Ten));
            var chiTiet = monAn.ChiTietMonAns!.Single();
            // 3 + 2 = 5 for the merged quantity; the detail is saved active, and its one picture
            // keeps the uploaded file name.
            Assert.Equal((5, true, "bun.png"), (chiTiet.Soluong, chiTiet.TrangThai, chiTiet.Anhs.Single().Ten));
        }

        [Fact]
        public async Task The_id_starts_as_one_no_dish_has()
        {
            // MA003 gives the highest number among ids of that form, and "khac" does not follow
            // the form, so the expected starting id is MA004.
            await Post("MonAn", new MonAn { Id = "MA003", Ten = "Cũ" });
            await Post("MonAn", new MonAn { Id = "khac", Ten = "Khác" });
            var page = await Open();

            // Saving at once, with no name typed, stores the dish under the suggested id.
            await Submit(page);

            await page.WaitForAssertionAsync(async () =>
                Assert.Contains("MA004", (await GetList<MonAn>("MonAn")).Select(m => m.Id)));
            page.WaitForAssertion(() => Assert.EndsWith("/quanlysanpham", Services.GetRequiredService<NavigationManager>().Uri));
        }

        [Fact]
        public async Task Details_in_the_table_are_edited_and_removed()
        {
            // A second packing makes the second row's combination differ, so the two rows stay
            // apart instead of merging.
            var chai = await Post("DongGoi", new DongGoi { Id = Guid.NewGuid(), Ten = "Chai" });
            var page = await Open();
            await AddDetail(page, 3);
            dongGoi = chai;
            await AddDetail(page, 1);
            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));

            // The first row's quantity becomes 8 and the second row is removed, so the single
            // saved detail must carry 8.
            await page.InvokeAsync(() => page.Find("tbody tr input").Change("8"));
            await page.InvokeAsync(() => page.FindAll("tbody .btn-danger")[1].Click());
            page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
            await Type(page, "Canh");
            await Submit(page);

            await page.WaitForAssertionAsync(async () =>
                Assert.Equal(8, (await GetList<ChiTietMonAn>("ChiTietMonAn")).Single().Soluong));
        }

        [Fact]
        public async Task A_new_category_added_beside_its_select_appears_in_it()
        {
            var page = await Open();

            // The add button beside the first select, the category one, opens a modal for a new
            // category.
            await page.InvokeAsync(() => page.FindAll(".select-with-add .btn-add")[0].Click());
            LinkedStylesheetsExist(page);
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Món nướng"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());

            // The new category shows among the select's options and is also stored through the
            // API.
            page.WaitForAssertion(() => Assert.Contains("Món nướng", page.Find(".form-inline select").TextContent));
            Assert.Contains("Món nướng", (await GetList<TheLoai>("TheLoai")).Select(t => t.Ten));
        }

        [Fact]
        public async Task An_id_the_api_holds_is_refused()
        {
            // Typing "Canh" makes the form's Id collide with this stored dish, and the save is
            // refused with the dish error.
            await Post("MonAn", new MonAn { Id = "canh", Ten = "Canh" });
            var page = await Open();

            await Type(page, "Canh");
            await Submit(page);

            page.WaitForAssertion(() => Assert.Equal("❌ Lỗi khi thêm món ăn.", page.Find(".success-message").TextContent));
        }

        [Fact]
        public async Task A_detail_the_api_refuses_is_reported()
        {
            var page = await Open();
            // Set after Open, so loading the lists is unaffected; the predicate matches only
            // requests whose path ends in /ChiTietMonAn.
            ApiTuChoi = r => r.RequestUri!.AbsolutePath.EndsWith("/ChiTietMonAn");
            await Type(page, "Canh");
            await AddDetail(page, 3);

            await Submit(page);

            // The message gives the number of failed details, 1 here, and the page does not go on
            // to the list.
            page.WaitForAssertion(() => Assert.Equal("❌ Lỗi khi thêm 1 chi tiết.", page.Find(".success-message").TextContent));
            Assert.DoesNotContain("quanlysanpham", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public async Task Only_ten_pictures_are_taken_and_no_other_files()
        {
            var page = await Open();
            // eleven files, the first of them a page and not a picture: the first ten are taken, and the page is not stored
            var tep = Enumerable.Range(1, 10).Select(i => InputFileContent.CreateFromBinary(new byte[] { 1 }, $"a{i}.png"))
                .Prepend(InputFileContent.CreateFromText("<script></script>", "a.html")).ToArray();

            // All eleven files are handed to the InputFile component in a single upload.
            page.FindComponent<InputFile>().UploadFiles(tep);

            // Of the first ten files only nine are pictures, and a10.png is the eleventh, past the
            // cap, so nine previews and nine stored PNGs remain.
            page.WaitForAssertion(() => Assert.Equal(9, page.FindAll(".image-preview img").Count));
            // Stored files are looked up in the uploads folder under the web root that the test
            // services provide.
            var uploads = Path.Combine(Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().WebRootPath, "uploads");
            Assert.Equal(9, Directory.GetFiles(uploads, "*.png").Length);
            Assert.Empty(Directory.GetFiles(uploads, "*.html"));
        }

        [Fact]
        public async Task Lam_moi_empties_the_form()
        {
            var page = await Open();
            await Type(page, "Canh");
            await AddDetail(page, 3);

            // The secondary button of the form actions clears both the detail rows and the name.
            await page.InvokeAsync(() => page.Find(".form-actions .btn-secondary").Click());

            page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
            Assert.Equal("", page.Find(".form-group input").GetAttribute("value"));
        }
    }
}
