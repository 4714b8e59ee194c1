namespace API.Models
{
    public class MonAn
    {
        public string Id { get; set; } = "";
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
        public DateTime? HanSuDung { get; set; }
        public bool TrangThai { get; set; }
        public List<ChiTietMonAn>? ChiTietMonAns { get; set; }
    }
}
