/*
 * Models one property listing in the XML shape that XmlSerializer reads and writes, along with
 * enums for its kind, sub kind, extras, image group and rent type. Load deserializes a listing
 * file and then walks the three image lists. It stamps each image with the group of the list it
 * sits in and turns its relative path into an absolute one under the file's folder. Read-only
 * properties derive shortened orientation and fitment text, a sub type label and one joined image
 * list. The HouseData and HouseRentData constructors fill every nested object and list, so a newly
 * built instance can be read without null checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Openlab.Utils;

namespace HouseClient
{
    public enum HouseDataType
    {
        Sell,
        Rent,
        /// <summary>
        /// Sale and Sell share one underlying value, so a test against either name matches both.
        /// </summary>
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

    /// <summary>
    /// Values combine bitwise, and None (0) means no extra is set.
    /// </summary>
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
        /// <summary>
        /// These aliases share the value of the name they point to: HouseDoor is Indoor, and
        /// HouseType, Default and LayOut are one value.
        /// </summary>
        HouseDoor = Indoor,
        HouseType = LayOut,
        Default = LayOut,
        Subdivision = AreaImage,
    }

    public enum HouseRentType
    {
        Whole,
        Share,
    }

    public class HouseImage
    {
        // Set by the list the image is in (HouseData.Load).
        [XmlIgnore]
        public HouseImageEnum ImageType { get; set; }
        public string LocalImage { get; set; }
        public string Title { get; set; }
    }

    // One listing; a listing file is this class as XmlSerializer writes it (root element HouseData).
    public class HouseData
    {
        /// <summary>
        /// Built once and reused by every Load call.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(HouseData));

        public HouseData()
        {
            // Every nested object and list starts non-null, so AllImages and the string helpers
            // work on an instance that was never loaded.
            HouseType = new HouseType();
            HouseFloor = new HouseFloor();
            RentData = new HouseRentData();
            OfficeData = new HouseOfficeData();
            ShopData = new HouseShopData();
            Images = new List<HouseImage>();
            HouseTypeImages = new List<HouseImage>();
            AreaImages = new List<HouseImage>();
        }

        // Reads a listing file; image paths are taken relative to the file's folder.
        public static HouseData Load(string path)
        {
            HouseData data;
            // The reader is closed before the images are fixed up; a missing file or malformed XML
            // throws here, and nothing is returned.
            using (StreamReader reader = new StreamReader(path))
            {
                data = (HouseData)_serializer.Deserialize(reader);
            }
            // GetFullPath runs first, so a relative listing path still gives an absolute folder,
            // and that folder becomes the base of every image path.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            // Each list is stamped with its own group, because ImageType is XmlIgnore and so never
            // comes from the file.
            SetImages(data.Images, HouseImageEnum.Indoor, folder);
            SetImages(data.HouseTypeImages, HouseImageEnum.LayOut, folder);
            SetImages(data.AreaImages, HouseImageEnum.AreaImage, folder);
            return data;
        }

        private static void SetImages(List<HouseImage> images, HouseImageEnum type, string folder)
        {
            // Images are changed in place. Path.Combine keeps an image path that is already
            // rooted, so an absolute LocalImage stays as it is, while img\1.jpg under C:\data
            // becomes C:\data\img\1.jpg. An image with no LocalImage makes Path.Combine throw,
            // which fails the whole Load.
            foreach (HouseImage image in images)
            {
                image.ImageType = type;
                image.LocalImage = Path.GetFullPath(Path.Combine(folder, image.LocalImage));
            }
        }

        public HouseDataType DataType { get; set; }
        public HouseDataSubType SubType { get; set; }
        public HouseExtType HouseExtType { get; set; }

        public string SubTypeName
        {
            get
            {
                // Gives the display label for SubType; House and any value outside the listed
                // cases fall to the default label.
                switch (SubType)
                {
                    case HouseDataSubType.Villa:
                        return "别墅";
                    case HouseDataSubType.Store:
                        return "商住楼";
                    case HouseDataSubType.Tradeland:
                        return "厂房";
                    case HouseDataSubType.Shop:
                        return "商铺";
                    case HouseDataSubType.Office:
                        return "写字楼";
                    default:
                        return "住宅";
                }
            }
        }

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
        public string FitmentType { get; set; }
        public string IsRent { get; set; }
        public string PropCompany { get; set; }

        // The orientation without its decoration: "南北通透" and "朝南" give "南北" and "南".
        public string ShortHouseOri
        {
            get
            {
                if (HouseOri == null)
                {
                    return null;
                }
                // The three markers are removed in this order and the result is trimmed, so text
                // with none of them comes back only trimmed.
                return HouseOri.Replace("通透", string.Empty).Replace("朝", string.Empty).Replace("向", string.Empty).Trim();
            }
        }

        // Two characters: 毛坯, 简装, 中装, 精装, 豪装 (another value stays as it is).
        public string ShortFitmentType
        {
            get
            {
                // Builds on ShortGanjiFitmentType: a single found character is expanded, while
                // null or an unmatched value of another length passes through unchanged.
                string key = ShortGanjiFitmentType;
                if (key == null || key.Length != 1)
                {
                    return key;
                }
                // For example 精 gives 精装, and 毛 is the one key that gets 坯 instead of 装.
                return key == "毛" ? "毛坯" : key + "装";
            }
        }

        // One character: 毛, 简, 中, 精, 豪 (another value stays as it is).
        public string ShortGanjiFitmentType
        {
            get
            {
                if (FitmentType == null)
                {
                    return null;
                }
                // Keys are tried in this order and the first one contained wins, so a value
                // holding both 简 and 精 yields 简.
                foreach (string key in new string[] { "毛", "简", "中", "精", "豪" })
                {
                    if (FitmentType.Contains(key))
                    {
                        return key;
                    }
                }
                // An unmatched value is returned whole; an empty FitmentType also ends up here,
                // and ShortFitmentType passes it on because its length is not 1.
                return FitmentType;
            }
        }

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

        /// <summary>
        /// Builds a new list on every call, in the order indoor, layout, area. Adding to or
        /// removing from the result leaves the three stored lists alone, although the HouseImage
        /// objects are shared with them.
        /// </summary>
        [XmlIgnore]
        public List<HouseImage> AllImages
        {
            get
            {
                List<HouseImage> images = new List<HouseImage>(Images);
                images.AddRange(HouseTypeImages);
                images.AddRange(AreaImages);
                return images;
            }
        }

        // The listing marks no default (cover) image of its own: the site makes the first upload the default.
        [XmlIgnore]
        public List<HouseImage> AllImagesWithoutDefault
        {
            get
            {
                // The same combined list as AllImages, with no image taken out.
                return AllImages;
            }
        }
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
        public HouseRentData()
        {
            // Payment and HouseHave start non-null, so HouseHaveString works on a new instance.
            Payment = new HousePayment();
            HouseHave = new List<string>();
        }

        public HousePayment Payment { get; set; }
        public List<string> HouseHave { get; set; }
        public HouseRentType RentType { get; set; }
        public string Orientation { get; set; }

        public string HouseHaveString
        {
            // Joined with commas and no spaces, so ["bed","tv"] gives bed,tv, and an empty list
            // gives an empty string.
            get { return string.Join(",", HouseHave); }
        }

        public string RentTypeString
        {
            // Whole, and any value other than Share, gives the whole-rent label.
            get { return RentType == HouseRentType.Share ? "合租" : "整租"; }
        }
    }

    public class HousePayment
    {
        public int PayNum { get; set; }
        public int DepositNum { get; set; }

        // 押一付三 for a deposit of 1 month and 3 months paid at a time.
        public string ToUpperString()
        {
            return "押" + CrawlHelper.ConvertIntToUpper(DepositNum) + "付" + CrawlHelper.ConvertIntToUpper(PayNum);
        }
    }

    public class HouseOfficeData
    {
        public HouseOfficeData()
        {
            // BaseService starts as an empty list rather than null.
            BaseService = new List<string>();
        }

        public string Type { get; set; }
        public string PropertyGrade { get; set; }
        public List<string> BaseService { get; set; }
    }

    public class HouseShopData
    {
        public HouseShopData()
        {
            // Both lists start empty rather than null.
            AimOperastion = new List<string>();
            BaseService = new List<string>();
        }

        public string Type { get; set; }
        public string ShopType { get; set; }
        public List<string> AimOperastion { get; set; }
        public List<string> BaseService { get; set; }
    }
}
