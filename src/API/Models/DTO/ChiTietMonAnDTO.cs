/*
 * View shape of a dish detail, adding the dish name and category name that ChiTietMonAnService
 * looks up. Its images reach JSON only as DanhSachAnh.
 */
using System.Text.Json.Serialization;

namespace API.Models.DTO
{
    public class ChiTietMonAnDTO
    {
        public Guid Id { get; set; }
        public string MonAnId { get; set; } = "";
        public string? Ten { get; set; }
        public string? TheLoai { get; set; }
        public Guid? TheLoaiId { get; set; }
        public Guid? ThuongHieuId { get; set; }
        public Guid? NhaCungCapId { get; set; }
        public Guid? DongGoiId { get; set; }
        public int Soluong { get; set; }
        public float Gia { get; set; }
        public string? Mota { get; set; }
        public bool TrangThai { get; set; }
        public List<Anh> DanhSachAnh { get; set; } = new();

        // Cùng một danh sách ảnh với DanhSachAnh
        [JsonIgnore]
        public List<Anh> Anhs { get => DanhSachAnh; set => DanhSachAnh = value; }
    }
}
