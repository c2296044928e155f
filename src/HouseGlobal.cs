namespace HouseClient
{
    public static class HouseGlobal
    {
        static HouseGlobal()
        {
            CurrentUser = new HouseUser();
        }

        // The client user (the broker); set by Program.CreateSite.
        public static HouseUser CurrentUser { get; set; }
    }

    public class HouseUser
    {
        public string City { get; set; }
    }
}
