namespace zenneTo.Messages
{
    public class AndroidCameraSettingsStatusMessage
    {
        public bool CameraStatus { get; set; }
        public bool AudioStatus { get; set; }
    }
}
