/*
 * Stand-in for the maker's V2X.License library, which can't be had here. It holds only the member
 * that NMEAGEN calls, and it always refuses, so the window closes at start until the real library
 * takes its place.
 */
namespace V2X.License
{
    public static class LicenseV2Xone
    {
        public static bool CheckLicense()
        {
            return false;
        }
    }
}
