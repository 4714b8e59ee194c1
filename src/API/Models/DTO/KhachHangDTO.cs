/*
 * Customer view that joins KhachHang fields with the name, phone, email and birth date that
 * DocKhachHang copies from the matching NguoiDung.
 */
namespace API.Models.DTO
{
    public class KhachHangDTO
    {
        public Guid Id { get; set; }
        public Guid NguoiDungId { get; set; }
        public string Ho { get; set; } = "";
        public string Ten { get; set; } = "";
        public string Sdt { get; set; } = "";
        public string Gmail { get; set; } = "";
        public DateTime NgaySinh { get; set; }
        public bool TrangThai { get; set; }
        public string? GhiChu { get; set; }
    }
}
