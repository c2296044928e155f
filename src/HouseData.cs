using System;
using System.Collections.Generic;

namespace HouseClient
{
    public enum HouseDataType
    {
        Sell,
        Rent,
        Sale = Sell,
    }

    public enum HouseDataSubType
    {
        House,
        Villa,
        Store,
        Tradeland,
        Shop,
        Office,
    }

    [Flags]
    public enum HouseExtType
    {
        None = 0,
        FenQi = 1,
    }

    public enum HouseImageEnum
    {
        Indoor,
        LayOut,
        AreaImage,
        HouseDoor = Indoor,
        HouseType = LayOut,
        Default = LayOut,
        Subdivision = AreaImage,
    }

    public class HouseImage
    {
        public HouseImageEnum ImageType { get; set; }
        public string LocalImage { get; set; }
        public string Title { get; set; }
    }

    public class HouseData
    {
        public HouseDataType DataType { get; set; }
        public HouseDataSubType SubType { get; set; }
        public string SubTypeName { get { return null; } }
        public HouseExtType HouseExtType { get; set; }

        public string Title { get; set; }
        public string Content { get; set; }
        public string AreaName { get; set; }
        public string Address { get; set; }
        public string Wymc { get; set; }
        public string CommName { get; set; }
        public string RDQY { get; set; }
        public string Traffic { get; set; }
        public string HouseCode { get; set; }
        public string UserDefineCode { get; set; }
        public string Privilege { get; set; }
        public string JZWX { get; set; }
        public string Jzjg { get; set; }
        public string HouseOri { get; set; }
        public string ShortHouseOri { get { return null; } }
        public string FitmentType { get; set; }
        public string ShortFitmentType { get { return null; } }
        public string ShortGanjiFitmentType { get { return null; } }
        public string IsRent { get; set; }
        public string PropCompany { get; set; }

        public float Price { get; set; }
        public float BuildArea { get; set; }
        public float UseArea { get; set; }
        public float PropFee { get; set; }
        public int HouseAge { get; set; }

        public bool IsDivisi { get; set; }
        public bool IsOverFiveYear { get; set; }

        public HouseType HouseType { get; set; }
        public HouseFloor HouseFloor { get; set; }
        public HouseRentData RentData { get; set; }
        public HouseOfficeData OfficeData { get; set; }
        public HouseShopData ShopData { get; set; }

        public List<HouseImage> Images { get; set; }
        public List<HouseImage> HouseTypeImages { get; set; }
        public List<HouseImage> AreaImages { get; set; }
        public List<HouseImage> AllImages { get { return null; } }
        public List<HouseImage> AllImagesWithoutDefault { get { return null; } }
    }

    public class HouseType
    {
        public int RoomCount { get; set; }
        public int OfficeCount { get; set; }
        public int ToiletCount { get; set; }
        public int CookroomCount { get; set; }
        public int BalconyCount { get; set; }
    }

    public class HouseFloor
    {
        public int ProFloor { get; set; }
        public int FloorNum { get; set; }
    }

    public class HouseRentData
    {
        public HousePayment Payment { get; set; }
        public List<string> HouseHave { get; set; }
        public string HouseHaveString { get { return null; } }
        public string RentTypeString { get { return null; } }
        public string Orientation { get; set; }
    }

    public class HousePayment
    {
        public int PayNum { get; set; }
        public int DepositNum { get; set; }
        public string ToUpperString() { throw new NotImplementedException(); }
    }

    public class HouseOfficeData
    {
        public string Type { get; set; }
        public string PropertyGrade { get; set; }
        public List<string> BaseService { get; set; }
    }

    public class HouseShopData
    {
        public string Type { get; set; }
        public string ShopType { get; set; }
        public List<string> AimOperastion { get; set; }
        public List<string> BaseService { get; set; }
    }
}
