/*
 * Record keyed by a string Id rather than a Guid; Ten is required, so an empty Ten fails
 * validation with the attribute's message.
 */
using System.ComponentModel.DataAnnotations;

namespace API.Models
{
    public class MonAn
    {
        public string Id { get; set; } = "";
        [Required(ErrorMessage = "Vui lòng nhập tên món ăn")]
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
        public DateTime? HanSuDung { get; set; }
        public bool TrangThai { get; set; }
        public List<ChiTietMonAn>? ChiTietMonAns { get; set; }
    }
}
