/*
 * Customer record that points to its user by NguoiDungId, with status and note.
 */
namespace API.Models
{
    public class KhachHang
    {
        public Guid Id { get; set; }
        public Guid NguoiDungId { get; set; }
        public bool TrangThai { get; set; }
        public string? GhiChu { get; set; }
    }
}
