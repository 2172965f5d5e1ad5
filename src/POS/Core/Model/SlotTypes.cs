/*
 * String constants that name ad material kinds; ADItem uses IMG as its default MaterialType.
 */
namespace POS.Core.Model
{
    public class SlotTypes
    {
        public const string VDO = "VDO";
        public const string IMG = "IMG";
        public const string WEB = "WEB";

        public const string CONTENT = "CONTENT";
    }
}
