using API.Models;
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.BanHang
{
    public class BanHang : ComponentBase
    {
        public BanHang() { }
    }
}
