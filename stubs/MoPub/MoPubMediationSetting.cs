// Stand-in for the MoPub plugin's mediation settings: a vendor name with key/value pairs, kept only.
using System.Collections.Generic;

public class MoPubMediationSetting : Dictionary<string, object>
{
    public MoPubMediationSetting(string adVendor)
    {
        Add("adVendor", adVendor);
    }
}
