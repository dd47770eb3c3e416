/*
 * Holds static multipliers converting feet, nautical miles and statute miles into metres or
 * kilometres.
 */
namespace SoaringDotNET.Data
{
    public class ConvertionFactors
    {
        public static double FEET2METER = 0.3048;
        public static double NAUTICMILES2METERS = 1852;
        public static double NAUTICMILES2KILOMETERS = 1.852;
        public static double STATUTEMILES2METERS = 1609.344;
    }
}
