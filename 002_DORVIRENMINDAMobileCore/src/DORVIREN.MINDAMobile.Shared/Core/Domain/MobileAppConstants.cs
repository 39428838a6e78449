using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public static class MobileAppConstants
    {
        public const string TAG = "MINDAMobile";

        public static string MINDA_API_URL
        {
            get { return AppConstants.MINDA_API_URL; }
        }

        public static string MINDA_STS_URL
        {
            get { return AppConstants.MINDA_STS_URL; }
        }

        public static string MINDA_WEB_URL
        {
            get { return AppConstants.Setting("MINDA_WEB_URL"); }
        }

        // Intent extra keys
        public const string ANIMAL_KEY = "AnimalKey";
        public const string TAB_INDEX = "TabIndex";
        public const string PADDOCK_ID = "PaddockId";

        // NAIT location number 1 is always the accredited entity
        public const string AccreditedEntityText = "Accredited entity";

        // Semen batch codes: one letter then 3 or 4 digits (X123, X1234) for liquid, two letters then 3 or 4 digits (XY123) for frozen
        public const string LiquidBatchFormat = "^[A-Za-z]\\d{3,4}$";
        public const string FrozenBatchFormat = "^[A-Za-z]{2}\\d{3,4}$";
    }
}
