// Stand-in for OnlineMaps' OnlineMapsUIRawImageControl: the control for a map shown in a UI RawImage.
public class OnlineMapsUIRawImageControl : OnlineMapsControlBase
{
}
