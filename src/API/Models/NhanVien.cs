/*
 * Holds its Guid Id, a NguoiDungId, a ChucVuId that may be null, and a TrangThai flag.
 */
namespace API.Models
{
    public class NhanVien
    {
        public Guid Id { get; set; }
        public Guid NguoiDungId { get; set; }
        public Guid? ChucVuId { get; set; }
        public bool TrangThai { get; set; }
    }
}
