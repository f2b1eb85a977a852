using System;
using SQLite;

namespace zenneTo.Models
{
    // SQLite table: this phone's group and user
    public class SystemInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string GroupCode { get; set; }
        public string GroupPassword { get; set; }
        public string UserName { get; set; }
        public bool TrackedUser { get; set; }
        public bool MonitorUser { get; set; }
        public bool PasswordProtect { get; set; }
        public DateTime LastLocationRead { get; set; }
        public int GroupSize { get; set; }
    }
}
