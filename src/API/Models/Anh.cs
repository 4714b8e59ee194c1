/*
 * Image record holding an id, a name and a path string.
 */
namespace API.Models
{
    public class Anh
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string DuongDan { get; set; } = "";
    }
}
