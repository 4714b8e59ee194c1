/*
 * Page tests for DanhSachChiTietMonAn and its ThemChiTietMonAn form, run against the stub API.
 * Most tests start with OpenPhoBo. It posts the four lookup records, one MonAn with id phobo and
 * one ChiTietMonAn with one picture, then renders the page and waits for the detail grid. The
 * lookup records it keeps are reused by FillDetail and by the assertions. Results are checked both
 * in the rendered markup and by reading the stub's collections back through ApiClient.
 */
using Admin.Components.Pages.QuanLySanPham;
using API.Models;
using API.Models.DTO;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Tests
{
    // One dish with its details; its details added, edited and switched in the modal
    public class DanhSachChiTietMonAnTests : AdminTestContext
    {
        /// <summary>
        /// Set by OpenPhoBo and null until then, so FillDetail and any assertion on these fields
        /// need OpenPhoBo to have run first.
        /// </summary>
        private TheLoai theLoai = null!;
        private ThuongHieu thuongHieu = null!;
        private NhaCungCap nhaCungCap = null!;
        private DongGoi dongGoi = null!;
        private ChiTietMonAn chiTiet = null!;

        private async Task<IRenderedComponent<DanhSachChiTietMonAn>> OpenPhoBo()
        {
            (theLoai, thuongHieu, nhaCungCap, dongGoi) = await PostDanhMuc();
            // The Id is given rather than generated, so the stub keeps it and both the
            // ChiTietMonAn and the rendered page can refer to it.
            await Post("MonAn", new MonAn { Id = "phobo", Ten = "Phở bò", Mota = "Tái chín", TrangThai = true, HanSuDung = new DateTime(2030, 1, 1) });
            // The stored copy is kept so a later test can check that an edit leaves the same Id.
            chiTiet = await Post("ChiTietMonAn", new ChiTietMonAn
            {
                Id = Guid.NewGuid(), MonAnId = "phobo", TheLoaiId = theLoai.Id, ThuongHieuId = thuongHieu.Id,
                NhaCungCapId = nhaCungCap.Id, DongGoiId = dongGoi.Id, Soluong = 40, Mota = "Tô lớn", TrangThai = true,
                Anhs = new List<Anh> { new Anh { Id = Guid.NewGuid(), Ten = "pho.png", DuongDan = "/uploads/pho.png" } }
            });
            var page = Render<DanhSachChiTietMonAn>(p => p.Add(x => x.MonAnId, "phobo"));
            // Waits for the detail data to load and render, not just for the page's first render.
            page.WaitForAssertion(() => Assert.Contains("Bếp Việt", page.Find(".details-grid").TextContent));
            return page;
        }

        [Fact]
        public async Task Shows_the_dish_and_its_details()
        {
            var page = await OpenPhoBo();

            Assert.Equal("Phở bò", page.Find(".product-title").TextContent);
            // Six spans in grid order: the TheLoai, ThuongHieu, NhaCungCap and DongGoi names, then
            // Soluong 40 as text, then Mota.
            Assert.Equal(new[] { "Món chính", "Bếp Việt", "Chợ Lớn", "Hộp giấy", "40", "Tô lớn" },
                page.FindAll(".detail-info .info-item span").Select(e => e.TextContent));
            await page.InvokeAsync(() => page.Find(".image-gallery img").Click());
            // Clicking the picture calls the JS function with the image path as its first
            // argument; VerifyInvoke fails if it was never called.
            Assert.Equal("/uploads/pho.png", JSInterop.VerifyInvoke("imageGallery.showLightbox").Arguments[0]);
        }

        [Fact]
        public async Task Edits_of_the_dish_are_saved_or_cancelled()
        {
            var page = await OpenPhoBo();

            await page.InvokeAsync(() => page.Find(".btn-edit").Click());
            await page.InvokeAsync(() => page.Find(".product-title-input").Change("Phở bò đặc biệt"));
            await page.InvokeAsync(() => page.Find(".form-textarea").Change("Nước dùng mới"));
            // The date input takes yyyy-MM-dd text; the assertion below expects it read as year,
            // month, day in HanSuDung.
            await page.InvokeAsync(() => page.Find(".form-input-date").Change("2031-02-03"));
            await page.InvokeAsync(() => page.Find("input[type=checkbox]").Change(false));
            await page.InvokeAsync(() => page.Find(".btn-save").Click());

            // The whole block, including the GET, is retried until the PUT reaches the stub or the
            // ten-second timeout from the base class passes.
            await page.WaitForAssertionAsync(async () =>
            {
                var monAn = (await GetList<MonAn>("MonAn")).Single();
                Assert.Equal(("Phở bò đặc biệt", "Nước dùng mới", new DateTime(2031, 2, 3), false),
                    (monAn.Ten, monAn.Mota, monAn.HanSuDung, monAn.TrangThai));
            });
            page.WaitForAssertion(() => Assert.Equal("Phở bò đặc biệt", page.Find(".product-title").TextContent));

            await page.InvokeAsync(() => page.Find(".btn-edit").Click());
            await page.InvokeAsync(() => page.Find(".product-title-input").Change("Tên tạm"));
            // Cancel must discard the typed title, so the title shown stays the saved one.
            await page.InvokeAsync(() => page.Find(".btn-cancel").Click());
            page.WaitForAssertion(() => Assert.Equal("Phở bò đặc biệt", page.Find(".product-title").TextContent));
        }

        [Fact]
        public async Task A_dish_without_a_name_is_not_saved()
        {
            var page = await OpenPhoBo();

            await page.InvokeAsync(() => page.Find(".btn-edit").Click());
            await page.InvokeAsync(() => page.Find(".product-title-input").Change(""));
            await page.InvokeAsync(() => page.Find(".btn-save").Click());

            // The message comes from the Required attribute on MonAn.Ten; validation stops the
            // save, so the stub still holds the old name.
            Assert.Equal("Vui lòng nhập tên món ăn", page.Find(".validation-errors").TextContent.Trim());
            Assert.Equal("Phở bò", (await GetList<MonAn>("MonAn")).Single().Ten);
        }

        [Fact]
        public async Task Saves_the_api_refuses_are_reported_and_change_nothing()
        {
            var page = await OpenPhoBo();
            // From here on, every PUT gets a 500 from TuChoi, so each save below fails while GETs
            // still reach the stub.
            ApiTuChoi = r => r.Method == HttpMethod.Put;
            void Says(string loi) => page.WaitForAssertion(() => Assert.Equal(loi, page.Find(".message-box span").TextContent));

            await page.InvokeAsync(() => page.Find(".btn-edit").Click());
            await page.InvokeAsync(() => page.Find(".product-title-input").Change("Phở gà"));
            await page.InvokeAsync(() => page.Find(".btn-save").Click());
            Says("Lỗi khi cập nhật món ăn!");
            // The form stays in edit mode after the failed save.
            Assert.NotNull(page.Find(".btn-save"));

            await page.InvokeAsync(() => page.Find(".btn-cancel").Click());
            await page.InvokeAsync(() => page.Find(".detail-card .btn-edit").Click());
            await page.InvokeAsync(() => page.Find(".modal-content input[type=number]").Change("12"));
            await page.InvokeAsync(() => page.Find(".modal-content .btn-success").Click());
            Says("Lỗi khi cập nhật chi tiết!");
            // The modal stays open after the failure.
            Assert.NotNull(page.Find(".modal-content"));

            await page.InvokeAsync(() => page.Find(".modal-content .btn-close").Click());
            await page.InvokeAsync(() => page.Find(".details-header .btn-primary").Click());
            // These are the same four choices as the seeded detail, so the form updates that
            // detail with a PUT rather than adding one, and reports the update error.
            await FillDetail(page, theLoai.Id, 9);
            await page.InvokeAsync(() => page.Find(".modal-content .btn-success").Click());
            Says("Lỗi khi cập nhật chi tiết!");

            await page.InvokeAsync(() => page.Find(".modal-content .btn-close").Click());
            // confirm must answer true for the switch to reach the API; the page then shows the
            // failure while the status text stays unchanged.
            JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
            await page.InvokeAsync(() => page.Find(".detail-card .btn-delete").Click());
            Says("Lỗi khi đổi trạng thái!");
            Assert.Equal("Hoạt động", page.Find(".detail-status").TextContent.Trim());
            // Soluong is still 40: none of the refused saves changed the stored detail.
            Assert.Equal(40, (await GetList<ChiTietMonAn>("ChiTietMonAn")).Single().Soluong);
        }

        [Fact]
        public void An_unknown_dish_shows_the_error()
        {
            // Nothing is posted, so the store holds no MonAn and loading this MonAnId fails; only
            // the start of the message is checked.
            var page = Render<DanhSachChiTietMonAn>(p => p.Add(x => x.MonAnId, "khongco"));

            page.WaitForAssertion(() => Assert.Contains("Lỗi khi tải dữ liệu: ", page.Find(".message-box").TextContent));
        }

        /// <summary>
        /// Sets the modal's first four selects in the order TheLoai, ThuongHieu, NhaCungCap,
        /// DongGoi, then the number input.
        /// </summary>
        private async Task FillDetail(IRenderedComponent<DanhSachChiTietMonAn> page, Guid theLoaiId, int soLuong)
        {
            var ids = new[] { theLoaiId, thuongHieu.Id, nhaCungCap.Id, dongGoi.Id };
            for (var i = 0; i < ids.Length; i++)
            {
                var index = i;
                await page.InvokeAsync(() => page.FindAll(".modal-content select")[index].Change(ids[index].ToString()));
            }
            await page.InvokeAsync(() => page.Find(".modal-content input[type=number]").Change(soLuong.ToString()));
        }

        [Fact]
        public async Task A_new_detail_is_saved_with_its_pictures()
        {
            var page = await OpenPhoBo();
            // A new TheLoai makes the four choices differ from the seeded detail's, so the save
            // adds a second ChiTietMonAn instead of updating the first.
            var doUong = await Post("TheLoai", new TheLoai { Id = Guid.NewGuid(), Ten = "Đồ uống" });

            await page.InvokeAsync(() => page.Find(".details-header .btn-primary").Click());
            // Waits until the modal's first select lists the TheLoai posted after the page had
            // loaded.
            page.WaitForAssertion(() => Assert.Contains("Đồ uống", page.Find(".modal-content select").TextContent));
            LinkedStylesheetsExist(page);
            await FillDetail(page, doUong.Id, 5);
            await page.InvokeAsync(() => page.Find(".modal-content textarea").Change("Ly lớn"));
            // Three bytes under a .png name are enough, because UploadService checks only the
            // extension, not the content.
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "tra.png"));
            page.WaitForAssertion(() => Assert.Contains("tra.png", page.Find(".image-preview").TextContent));
            await page.InvokeAsync(() => page.Find(".modal-content .btn-success").Click());

            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".detail-card").Count));
            var moi = (await GetList<ChiTietMonAn>("ChiTietMonAn")).Single(ct => ct.TheLoaiId == doUong.Id);
            // The new detail takes the page's MonAnId, the entered Soluong and Mota, TrangThai
            // true, and one Anh named after the uploaded file.
            Assert.Equal(("phobo", 5, "Ly lớn", true, "tra.png"), (moi.MonAnId, moi.Soluong, moi.Mota, moi.TrangThai, moi.Anhs.Single().Ten));
            // DuongDan is the /uploads/... Url, so trimming the slash gives the saved file's path
            // under this test's temporary web root.
            Assert.True(File.Exists(Path.Combine(Services.GetService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>()!.WebRootPath, moi.Anhs[0].DuongDan.TrimStart('/'))));
        }

        [Fact]
        public async Task The_same_four_choices_update_the_detail_that_has_them()
        {
            var page = await OpenPhoBo();

            await page.InvokeAsync(() => page.Find(".details-header .btn-primary").Click());
            await FillDetail(page, theLoai.Id, 9);
            await page.InvokeAsync(() => page.Find(".modal-content .btn-success").Click());

            // With the seeded detail's four ids, the stub still holds a single ChiTietMonAn, now
            // with Soluong 9 instead of 40.
            await page.WaitForAssertionAsync(async () => Assert.Equal(9, (await GetList<ChiTietMonAn>("ChiTietMonAn")).Single().Soluong));
        }

        [Fact]
        public async Task An_edited_detail_keeps_its_pictures()
        {
            var page = await OpenPhoBo();

            await page.InvokeAsync(() => page.Find(".detail-card .btn-edit").Click());
            // Waits for the existing picture to appear in the form before the edit.
            page.WaitForAssertion(() => Assert.Contains("pho.png", page.Find(".modal-content .image-preview").TextContent));
            await page.InvokeAsync(() => page.Find(".modal-content input[type=number]").Change("12"));
            await page.InvokeAsync(() => page.Find(".modal-content .btn-success").Click());

            await page.WaitForAssertionAsync(async () =>
            {
                var sua = (await GetList<ChiTietMonAn>("ChiTietMonAn")).Single();
                // The Id, Mota and picture are unchanged; only Soluong moved from 40 to 12.
                Assert.Equal((chiTiet.Id, 12, "Tô lớn", "pho.png"), (sua.Id, sua.Soluong, sua.Mota, sua.Anhs.Single().Ten));
            });
        }

        [Fact]
        public void A_detail_updated_unchanged_is_not_merged_into_itself()
        {
            // The list passed to the form holds the very object being edited, so saving it
            // unchanged must leave both that object and the one sent to OnThemChiTiet with Soluong
            // 40 and exactly one picture.
            var dangSua = new ChiTietMonAnDTO { Id = Guid.NewGuid(), MonAnId = "phobo", Soluong = 40, DanhSachAnh = new List<Anh> { new Anh { Ten = "pho.png" } } };
            ChiTietMonAnDTO? gui = null;
            var form = Render<ThemChiTietMonAn>(p => p
                .Add(x => x.DanhSachChiTiet, new List<ChiTietMonAnDTO> { dangSua })
                .Add(x => x.ChiTietMonAnSua, dangSua)
                .Add(x => x.MonAnId, "phobo")
                .Add(x => x.OnThemChiTiet, ct => gui = ct));
            form.WaitForAssertion(() => Assert.Contains("pho.png", form.Find(".image-preview").TextContent));

            form.Find(".btn-success").Click();

            Assert.Equal((40, 1), (dangSua.Soluong, dangSua.DanhSachAnh.Count));
            Assert.Equal((40, 1), (gui!.Soluong, gui.DanhSachAnh.Count));
        }

        [Fact]
        public async Task Switching_a_status_asks_first()
        {
            var page = await OpenPhoBo();
            var confirm = JSInterop.Setup<bool>("confirm", _ => true);

            // Answering false cancels the switch, so the stored TrangThai stays true.
            confirm.SetResult(false);
            await page.InvokeAsync(() => page.Find(".detail-card .btn-delete").Click());
            Assert.True((await GetList<ChiTietMonAn>("ChiTietMonAn")).Single().TrangThai);

            JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
            await page.InvokeAsync(() => page.Find(".detail-card .btn-delete").Click());
            // After confirming, the stored TrangThai turns false; the GET is retried until the PUT
            // has landed.
            await page.WaitForAssertionAsync(async () => Assert.False((await GetList<ChiTietMonAn>("ChiTietMonAn")).Single().TrangThai));
        }
    }
}
