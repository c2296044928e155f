namespace HouseClient
{
    public static class StringResource
    {
        public static string FormError { get { return null; } }
        public static string AreaError { get { return null; } }
        public static string CheckMobileInfo { get { return null; } }
        public static string AreaName { get { return null; } }
    }
}
