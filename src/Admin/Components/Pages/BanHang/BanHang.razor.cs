/*
 * Blazor page at /banhang that lets the user pick a customer from a dropdown and then a delivery
 * address for that customer. The customer list is loaded once in OnInitializedAsync. Choosing a
 * customer stores its Id in khachHangId and clears any earlier address. The button then fetches
 * addresses for that Id and opens the AddressSelect child, whose callbacks write the chosen
 * address back into diaChiDaChon and hide the dialog.
 */
using API.Models;
using API.Models.DTO;
using Admin.Components.Pages.KhachHang;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.BanHang
{
    [Route("/banhang")]
    public class BanHang : ComponentBase
    {
        [Inject] private IApiService apiService { get; set; } = default!;

        private List<KhachHangDTO> khachHangs = new();
        private List<DiaChi> diaChis = new();
        private Guid khachHangId;
        private DiaChi? diaChiDaChon;
        private bool showAddressSelect = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Bán hàng")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.AddMarkupContent(5, "<h1>Bán hàng</h1>");
            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "class", "khach-hang");
            // Creating the callback with this as receiver makes the page re-render after
            // ChonKhachHang runs, so the cleared address disappears from the view.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChonKhachHang));
            builder.AddMarkupContent(9, "<option value=\"\">-- Khách hàng --</option>");
            foreach (var kh in khachHangs)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value", kh.Id);
                builder.AddContent(12, kh.Ho + " " + kh.Ten);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-primary");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoChonDiaChi));
            builder.AddContent(16, "Chọn địa chỉ giao hàng");
            builder.CloseElement();

            // The delivery line shows only after AddressSelect has reported a choice that no later
            // customer change has cleared.
            if (diaChiDaChon != null)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "dia-chi-da-chon");
                builder.AddContent(19, "Giao đến: " + diaChiDaChon.DiaChiCuThe + ", " + diaChiDaChon.Tinh);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<AddressSelect>(20);
            builder.AddComponentParameter(21, "Visible", showAddressSelect);
            builder.AddComponentParameter(22, "Addresses", diaChis);
            // Selecting an address in the child stores it here, and the page then re-renders and
            // shows the Giao đến line.
            builder.AddComponentParameter(23, "OnAddressSelected", EventCallback.Factory.Create<DiaChi>(this, diaChi => diaChiDaChon = diaChi));
            builder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create(this, () => showAddressSelect = false));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            khachHangs = await QuanLyKhachHang.DocKhachHang(apiService);
        }

        private void ChonKhachHang(ChangeEventArgs e)
        {
            // On the empty placeholder option TryParse fails and leaves khachHangId as Guid.Empty,
            // so a later address lookup filters on Guid.Empty.
            Guid.TryParse(e.Value?.ToString(), out khachHangId);
            diaChiDaChon = null;
        }

        // Địa chỉ của khách hàng đang chọn
        private async Task MoChonDiaChi()
        {
            // A null response becomes an empty list. All addresses are fetched and then filtered
            // here by khachHangId, so a customer with no addresses opens the dialog with an empty
            // list.
            var tatCa = await apiService.GetAsync<List<DiaChi>>("DiaChi") ?? new();
            diaChis = tatCa.Where(d => d.KhachHangId == khachHangId).ToList();
            showAddressSelect = true;
        }
    }
}
