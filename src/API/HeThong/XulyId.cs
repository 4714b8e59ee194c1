/*
 * Empty class with no members, registered as a scoped admin service.
 */
namespace API.HeThong
{
    public class XulyId
    {
    }
}
