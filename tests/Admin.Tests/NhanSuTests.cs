/*
 * Page tests for QuanLyKhachHang, QuanLyNhanVien and QuanLyChucVu against the stub API. Each test
 * fills the add or edit modal through Fill and form submits. It then reads the table through Rows
 * and the stored records through GetList. Messages the pages show through Swal.fire are read back
 * by LastSwal from the calls that loose JS interop recorded.
 */
using Admin.Components.Pages.KhachHang;
using Admin.Components.Pages.QuanLyChucVu;
using Admin.Components.Pages.QuanLyNhanVien;
using API.Models;
using Bunit;

namespace Admin.Tests
{
    // Customers, employees and positions
    public class NhanSuTests : AdminTestContext
    {
        /// <summary>
        /// Each row becomes its cells' text joined by '|', so an empty cell shows as two bars next
        /// to each other.
        /// </summary>
        private static string[] Rows<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.FindAll("tbody tr").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(td => td.TextContent))).ToArray();

        /// <summary>
        /// Relies on the input order in the modal: the first two text inputs take Ho and Ten, and
        /// the date input takes yyyy-MM-dd text.
        /// </summary>
        private static async Task Fill<T>(IRenderedComponent<T> page, string ho, string ten, string ngaySinh) where T : Microsoft.AspNetCore.Components.IComponent
        {
            await page.InvokeAsync(() => page.FindAll(".modal-body input.form-control")[0].Change(ho));
            await page.InvokeAsync(() => page.FindAll(".modal-body input.form-control")[1].Change(ten));
            await page.InvokeAsync(() => page.Find(".modal-body input[type=date]").Change(ngaySinh));
        }

        /// <summary>
        /// Takes the first argument of the latest Swal.fire call as text; with no recorded call
        /// there is nothing to take and it throws.
        /// </summary>
        private string LastSwal() => JSInterop.Invocations["Swal.fire"].Last().Arguments[0]!.ToString()!;

        [Fact]
        public async Task Customers_are_added_and_edited()
        {
            var page = Render<QuanLyKhachHang>();
            await page.InvokeAsync(() => page.Find(".container .btn-success").Click());
            await Fill(page, "Nguyễn", "An", "1990-05-06");
            await page.InvokeAsync(() => page.FindAll(".modal-body input.form-control")[2].Change("0901234567"));
            await page.InvokeAsync(() => page.Find(".modal-body textarea").Change("Khach quen"));
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());

            // Expected cells: index 1, Ho and Ten joined, Sdt, an empty cell, the yyyy-MM-dd entry
            // shown as dd/MM/yyyy, the status text for TrangThai false, the note, and the edit
            // label with its U+FE0F variation selector.
            page.WaitForAssertion(() => Assert.Equal(new[] { "1|Nguyễn An|0901234567||06/05/1990|Ngừng hoạt động|Khach quen|✏\uFE0F Sửa" }, Rows(page)));
            Assert.Contains("Thêm khách hàng thành công.", LastSwal());

            await page.InvokeAsync(() => page.Find("tbody .btn-warning").Click());
            await page.InvokeAsync(() => page.FindAll(".modal-body input.form-control")[1].Change("Bình"));
            // Checking the box sets TrangThai, so the status text in the row switches.
            await page.InvokeAsync(() => page.Find(".modal-body input[type=checkbox]").Change(true));
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());

            page.WaitForAssertion(() => Assert.StartsWith("1|Nguyễn Bình|0901234567||06/05/1990|Hoạt động|", Rows(page).Single()));
            // The edit updates the record in place: there is still one KhachHang, and its
            // NguoiDung holds the new Ten.
            Assert.Single(await GetList<KhachHang>("KhachHang"));
            Assert.Equal("Bình", (await GetList<NguoiDung>("NguoiDung")).Single().Ten);
        }

        [Fact]
        public async Task A_customer_without_a_name_or_with_digits_in_it_is_refused()
        {
            var page = Render<QuanLyKhachHang>();
            await page.InvokeAsync(() => page.Find(".container .btn-success").Click());
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());
            Assert.Contains("Chưa nhập thông tin Họ Tên", LastSwal());

            // A digit in Ho trips the special-character check; neither submit stores a NguoiDung.
            await Fill(page, "Tran1", "An", "1990-05-06");
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());

            Assert.Contains("Họ hoặc tên chứa ký tự đặc biệt", LastSwal());
            Assert.Empty(await GetList<NguoiDung>("NguoiDung"));
        }

        [Fact]
        public async Task Employees_are_added_with_a_position_they_keep_on_edit()
        {
            var quanLy = await Post("ChucVu", new ChucVu { Id = Guid.NewGuid(), Ten = "Quản lý" });
            var page = Render<QuanLyNhanVien>();
            await page.InvokeAsync(() => page.Find(".container .btn-success").Click());
            // ChucVu options load asynchronously, so this waits for the posted one before
            // selecting it.
            page.WaitForAssertion(() => Assert.Contains("Quản lý", page.Find(".modal-body select").TextContent));
            await Fill(page, "Trần", "Minh", "1995-01-01");
            await page.InvokeAsync(() => page.Find(".modal-body select").Change(quanLy.Id.ToString()));
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());
            page.WaitForAssertion(() => Assert.StartsWith("1|Trần Minh|||01/01/1995|Quản lý|", Rows(page).Single()));

            await page.InvokeAsync(() => page.Find("tbody .btn-warning").Click());
            await page.InvokeAsync(() => page.FindAll(".modal-body input.form-control")[1].Change("Khoa"));
            // The select is left untouched on edit, yet the stored NhanVien must keep the same
            // ChucVuId and the row still shows its Ten.
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());

            page.WaitForAssertion(() => Assert.StartsWith("1|Trần Khoa|||01/01/1995|Quản lý|", Rows(page).Single()));
            Assert.Equal(quanLy.Id, (await GetList<NhanVien>("NhanVien")).Single().ChucVuId);
        }

        [Fact]
        public async Task An_employee_under_thirteen_is_refused()
        {
            var page = Render<QuanLyNhanVien>();
            await page.InvokeAsync(() => page.Find(".container .btn-success").Click());
            // AddYears(-13).AddDays(1) gives the latest birth date that is still under thirteen,
            // since this person turns thirteen tomorrow, so the page must refuse.
            await Fill(page, "Tran", "Minh", DateTime.Today.AddYears(-13).AddDays(1).ToString("yyyy-MM-dd"));
            await page.InvokeAsync(() => page.Find(".modal-body form").Submit());

            page.WaitForAssertion(() => Assert.Contains("Nhân viên phải từ 13 tuổi trở lên.", LastSwal()));
            Assert.Empty(await GetList<NguoiDung>("NguoiDung"));
        }

        [Fact]
        public async Task A_position_added_inside_the_employee_dialog_shows_in_its_select()
        {
            var page = Render<QuanLyNhanVien>();
            await page.InvokeAsync(() => page.Find(".container .btn-success").Click());

            await page.InvokeAsync(() => page.Find(".modal-body .btn-add").Click());
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Phục vụ"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());

            // Adding a ChucVu from the inner box refreshes the employee modal's select and closes
            // only the inner box.
            page.WaitForAssertion(() => Assert.Contains("Phục vụ", page.Find(".modal-body select").TextContent));
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal-box")));
        }

        [Fact]
        public async Task Positions_are_added_and_edited()
        {
            var page = Render<QuanLyChucVu>();

            // The '>' keeps only the direct child button, skipping the other .btn-success buttons
            // nested deeper in the container.
            await page.InvokeAsync(() => page.Find(".container > .btn-success").Click());
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Bếp trưởng"));
            await page.InvokeAsync(() => page.Find(".modal-box textarea").Change("Nấu ăn"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());
            page.WaitForAssertion(() => Assert.Equal(new[] { "1|Bếp trưởng|Nấu ăn|✏\uFE0F Sửa" }, Rows(page)));

            await page.InvokeAsync(() => page.Find("tbody .btn-warning").Click());
            await page.InvokeAsync(() => page.Find(".modal-box input").Change("Bếp phó"));
            await page.InvokeAsync(() => page.Find(".modal-box .btn-primary").Click());

            // The edit replaces Ten while the untouched Mota stays; the stub still holds a single
            // ChucVu.
            page.WaitForAssertion(() => Assert.Equal(new[] { "1|Bếp phó|Nấu ăn|✏\uFE0F Sửa" }, Rows(page)));
            Assert.Equal("Bếp phó", (await GetList<ChucVu>("ChucVu")).Single().Ten);
        }
    }
}
