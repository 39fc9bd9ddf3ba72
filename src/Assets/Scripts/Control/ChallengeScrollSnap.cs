/*
 * Springs a scrolling challenge grid back into range after the mouse is released. Start records
 * the top position and derives the bottom limit from the grid layout. Update checks the position
 * on each left-button release and starts a coroutine that moves the rect a fixed step per frame
 * until it reaches the limit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ChallengeScrollSnap : MonoBehaviour
{	
    public Canvas canvas;
	public float snapSpeed = 5f;
	
	public float minimumThreshold;
	public float maximumThreshold;
    private float minY;
    public float maxY;
    
	public RectTransform scrollRectTransform;
	
	public float maximumScroll;
	
	public float y;
	
	private ScrollRect scrollRect;
	
	// Use this for initialization
	void Start ()
	{
        minY = scrollRectTransform.position.y;
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        ChallengeSelector buttons = GetComponent<ChallengeSelector>();

        // Row count uses integer division. Example: cell height 100, spacing 20, 9 buttons, 3
        // columns, scale 1 gives 120 × (3×2+1) / 2 = 420.
        maxY = (grid.cellSize.y + (grid.spacing.y)) * ((buttons.buttons.Length / grid.constraintCount)*2 + 1) * canvas.scaleFactor / 2;

        if (GetComponent<ScrollRect>() != null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}
		else
		{
			Debug.Log("No ScrollRect component attached. Turning off script.");
			this.enabled = false;
		}
	}
	
	void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			DoSnap();
		}
		
		y = scrollRectTransform.position.y;
	}

	void DoSnap()
	{		
		if (scrollRectTransform.position.y < minY + minimumThreshold)
		{
			StartCoroutine("TopSnap");
		}
		else if (scrollRectTransform.position.y > maxY + maximumThreshold)
		{
			StartCoroutine("BottomSnap");
		}
	}
	
	IEnumerator TopSnap()
	{
		float incorrectY = scrollRectTransform.position.y;
        
        float correctY = minY;
		
		// Moves snapSpeed units per frame, not per second; the assignment after the loop then
		// lands exactly on minY.
		while (incorrectY < correctY)
		{
			incorrectY = incorrectY + snapSpeed;
            scrollRectTransform.position = new Vector3(scrollRectTransform.position.x, incorrectY, scrollRectTransform.position.z);
            yield return null;
		}
		
		scrollRectTransform.position = new Vector3(scrollRectTransform.position.x, minY, scrollRectTransform.position.z);
		
	}
	
	IEnumerator BottomSnap()
	{
		float incorrectY = scrollRectTransform.position.y;

        float correctY = maxY;
		
		while (incorrectY > correctY)
		{
			incorrectY = incorrectY - snapSpeed;
            scrollRectTransform.position = new Vector3(scrollRectTransform.position.x, incorrectY, scrollRectTransform.position.z);
            yield return null;
		}
		
		scrollRectTransform.position = new Vector3(scrollRectTransform.position.x, maxY, scrollRectTransform.position.z);
	}
}
