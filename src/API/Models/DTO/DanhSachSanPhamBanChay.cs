/*
 * Flat row for a best-selling list: image string, product name, quantity, float price and
 * category.
 */
namespace API.Models.DTO
{
    public class DanhSachSanPhamBanChay
    {
        public string Anh { get; set; } = "";
        public string TenSanPham { get; set; } = "";
        public int SoLuong { get; set; }
        public float GiaTien { get; set; }
        public string TheLoai { get; set; } = "";
    }
}
