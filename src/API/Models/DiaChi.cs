/*
 * Customer address: province, detailed address and a status flag, keyed by KhachHangId.
 */
namespace API.Models
{
    public class DiaChi
    {
        public Guid KhachHangId { get; set; }
        public string Tinh { get; set; } = "";
        public string DiaChiCuThe { get; set; } = "";
        public bool TrangThai { get; set; }
    }
}
