/*
 * Detail row of a dish, linked to it by the string MonAnId. Nullable Guid ids point to an optional
 * category, brand, supplier and packaging. It also carries quantity, float price, description,
 * status and its images.
 */
namespace API.Models
{
    public class ChiTietMonAn
    {
        public Guid Id { get; set; }
        public string MonAnId { get; set; } = "";
        public Guid? TheLoaiId { get; set; }
        public Guid? ThuongHieuId { get; set; }
        public Guid? NhaCungCapId { get; set; }
        public Guid? DongGoiId { get; set; }
        public int Soluong { get; set; }
        public float Gia { get; set; }
        public string? Mota { get; set; }
        public bool TrangThai { get; set; }
        public ThuongHieu? ThuongHieu { get; set; }
        public List<Anh> Anhs { get; set; } = new();
    }
}
