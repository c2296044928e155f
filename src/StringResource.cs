namespace HouseClient
{
    public static class StringResource
    {
        public static string FormError
        {
            get { return "网站页面表单已改变，无法发布"; }
        }

        public static string AreaError
        {
            get { return "找不到该小区，请检查小区名称"; }
        }

        // {0}: the site's name.
        public static string CheckMobileInfo
        {
            get { return "您在{0}绑定的手机号与系统中的不一致"; }
        }

        // The suffix a site may add to a community name.
        public static string AreaName
        {
            get { return "小区"; }
        }
    }
}
