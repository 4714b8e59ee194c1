/*
 * Shows a modal list of a customer's delivery addresses and reports the user's choice to the
 * parent through callbacks. The parent controls visibility: the component draws nothing unless
 * Visible is true and Addresses is not null, and it never changes Visible itself. Clicking an
 * address raises OnAddressSelected with that address and then OnClose, while the close button
 * raises only OnClose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components.Pages.BanHang
{
    public class AddressSelect : ComponentBase
    {
        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback<API.Models.DiaChi> OnAddressSelected { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public List<API.Models.DiaChi> Addresses { get; set; } = new List<API.Models.DiaChi>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null list hides the whole dialog, but an empty list still opens it and shows the
            // no-address message.
            if (!Visible || Addresses == null)
            {
                return;
            }

            // The overlay is a sibling placed before the box, not a wrapper around it; the box
            // opened next is closed at the very end.
            builder.AddMarkupContent(0, "<div class=\"address-select-overlay\"></div>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "address-select-box");
            builder.AddMarkupContent(3, "<h3 style=\"margin-top: 0; color: #ff9800;\">Chọn địa chỉ giao hàng</h3>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "address-select-list");
            if (Addresses.Count == 0)
            {
                builder.AddMarkupContent(6, "<div style=\"color:#999;\">Khách hàng chưa có địa chỉ</div>");
            }
            else
            {
                foreach (var address in Addresses)
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "address-select-item");
                    // The C# foreach variable is fresh on each pass, so each item's handler passes
                    // its own address, not the last one.
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAddress(address)));

                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "address-icon");
                    // TrangThai true marks the default address, which gets the house icon here and
                    // the badge below.
                    builder.AddContent(12, address.TrangThai ? "🏠" : "📍");
                    builder.CloseElement();

                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "address-details");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "address-label");
                    builder.AddContent(17, address.Tinh);
                    builder.CloseElement();
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "address-text");
                    builder.AddContent(20, address.DiaChiCuThe);
                    builder.CloseElement();
                    if (address.TrangThai)
                    {
                        builder.AddMarkupContent(21, "<span class=\"address-default\">Mặc định</span>");
                    }
                    // This closes the details div; the next call closes the item div.
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "close-address-select");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(25, "Đóng");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The selection is sent before the close notice, so the parent can store the address
        /// before it hides the dialog.
        /// </summary>
        private async Task SelectAddress(API.Models.DiaChi diaChi)
        {
            await OnAddressSelected.InvokeAsync(diaChi);
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// This only notifies the parent, which must set Visible to false to hide the dialog.
        /// </summary>
        private async Task Close()
        {
            await OnClose.InvokeAsync();
        }
    }
}
