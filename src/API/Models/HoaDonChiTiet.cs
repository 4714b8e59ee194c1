/*
 * Invoice line tying an invoice id to a dish id, quantity, amount and status.
 */
namespace API.Models
{
    public class HoaDonChiTiet
    {
        public Guid HoaDonId { get; set; }
        public string MonAnId { get; set; } = "";
        public int Soluong { get; set; }
        public float ThanhTien { get; set; }
        public bool TrangThai { get; set; }
    }
}
