/*
 * Invoice header: id, creation time, a string status and discounted total.
 */
namespace API.Models
{
    public class HoaDon
    {
        public Guid Id { get; set; }
        public DateTime NgayTao { get; set; }
        public string TrangThai { get; set; } = "";
        public float TongTienSauKhiGiam { get; set; }
    }
}
