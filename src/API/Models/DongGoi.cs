/*
 * Packaging record with an id, a name and a description.
 */
namespace API.Models
{
    public class DongGoi
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string Mota { get; set; } = "";
    }
}
