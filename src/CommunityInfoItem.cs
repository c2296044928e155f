/*
 * Holds one community's identifier as a plain data item.
 */
namespace HouseClient
{
    public class CommunityInfoItem
    {
        public string CommunityId { get; set; }
    }
}
