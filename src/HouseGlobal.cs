namespace HouseClient
{
    public static class HouseGlobal
    {
        public static HouseUser CurrentUser { get; set; }
    }

    public class HouseUser
    {
        public string City { get; set; }
    }
}
