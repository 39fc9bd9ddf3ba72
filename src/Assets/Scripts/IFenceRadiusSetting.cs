/// <summary>
/// Gets and sets a radius in tens of feet, and switches interactivity on or off.
/// </summary>
public interface IFenceRadiusSetting
{
	void SetValue(int radiusInTensOfFeet);
	int GetValue();
	void SetInteractable(bool isInteractable);
}
