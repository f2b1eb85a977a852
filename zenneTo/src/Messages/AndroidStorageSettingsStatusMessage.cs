namespace zenneTo.Messages
{
    public class AndroidStorageSettingsStatusMessage
    {
        public bool ExternalstorageStatus { get; set; }
    }
}
