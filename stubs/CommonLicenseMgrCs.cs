// Stand-in for the maker's licence library (CommonLicenseMgrCs), which can't be had here.
// It always refuses: support is reported as long expired, and nothing turns that off.
using System;

namespace CommonLicenseMgrCs
{
    public class LicenseAccessor
    {
        public long SupportExpiryTicks()
        {
            return DateTime.MinValue.Ticks;
        }
    }
}
