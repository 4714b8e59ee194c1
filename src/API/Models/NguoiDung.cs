/*
 * Record of a Guid Id, the Ho, Ten, Sdt and Gmail strings, which default to empty, and a NgaySinh
 * DateTime.
 */
namespace API.Models
{
    public class NguoiDung
    {
        public Guid Id { get; set; }
        public string Ho { get; set; } = "";
        public string Ten { get; set; } = "";
        public string Sdt { get; set; } = "";
        public string Gmail { get; set; } = "";
        public DateTime NgaySinh { get; set; }
    }
}
