/*
 * Supplies a dish id that no existing dish uses yet.
 */
namespace Admin.Service.IService
{
    public interface IMonAnService
    {
        Task<string> GetIdMonAn();
    }
}
