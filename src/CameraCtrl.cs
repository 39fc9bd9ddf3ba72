public class CameraCtrl
{
    // The drone's "resolution" value (see GetVideoStatusReply).
    public enum CAMERA_RESOLUTION
    {
        RES_VGA = 0,
        RES_720P = 1
    }
}
