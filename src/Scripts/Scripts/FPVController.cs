using UnityEngine;

/// <summary>
/// Present and enabled while the first person view is shown.
/// </summary>
public class FPVController : MonoBehaviour
{
	public static bool FPVActive { get; private set; }

	void OnEnable()
	{
		FPVActive = true;
	}

	void OnDisable()
	{
		FPVActive = false;
	}
}
