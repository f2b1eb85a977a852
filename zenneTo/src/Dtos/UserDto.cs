/*
 * A group member's account record: the group credentials, contact and display settings, role
 * flags, group size figures, and subscription and purchase state. ReadLocations uses only
 * UserName, to match reports, and MySymbol, which it copies into the member's UserInfo on every
 * read.
 */
using System;

namespace zenneTo.Dtos
{
    public class UserDto
    {
        public string GroupCode { get; set; }
        public string GroupPassword { get; set; }
        public string UserName { get; set; }
        public string MailAddress { get; set; }
        public string MySymbol { get; set; }
        public int MyColor { get; set; }
        public bool TrackedUser { get; set; }
        public bool MonitorUser { get; set; }
        public bool PasswordProtect { get; set; }
        public bool AdminUser { get; set; }
        public int GroupSize { get; set; }
        public int GroupSizeUpdated { get; set; }
        public DateTime CheckSubscriptionDate { get; set; }
        public DateTime EndSubscriptionDate { get; set; }
        public int SubscriptionType { get; set; }
        public bool SubscriptionCancelled { get; set; }
        public int VersionNumber { get; set; }
        public string PurchaseToken { get; set; }
        public int PricingModel { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
        public string DeviceInfo { get; set; }
    }
}
