/*
 * Scores how well the camera frames this object as a percentage. Start lays out 24 child blocks in
 * a grid, and GetPercent counts how many of them fall inside the "FirstPersonCamera" frustum,
 * tinting each block seen or hidden. It then subtracts a distance penalty, based on the gap to the
 * Control object, and, when asked, a ray-visibility term. GetPercent also sets goodView as a side
 * effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class PercentOfTarget : MonoBehaviour
{
    /// <summary>
    /// Prefab that Start clones once per block; it needs a MeshRenderer, because GetPercent reads
    /// its bounds.
    /// </summary>
    public GameObject renderBox;
    public Material seen;
    public Material hidden;

    Camera camera;
    /// <summary>
    /// Written only by GetPercent: true when the final percent is above 50 and the distance is
    /// under 40.
    /// </summary>
    public bool goodView;
    public PhotoTarget photoTarget;
    public float debugDistancePen;

    /// <summary>
    /// Centre of the no-penalty band: distances within 5 units of this value score a zero distance
    /// penalty.
    /// </summary>
    public float fullScreenDistance = 10;

    /// <summary>
    /// Start's 4×6 layout loop indexes 24 entries, so this count must be at least 24. It is also
    /// the divisor for both percentages in GetPercent.
    /// </summary>
    int amountOfBlocks = 24;
    List<GameObject> blocks = new List<GameObject>();

    /// <summary>
    /// Sets the near and far penalty thresholds in GetPercent. With the defaults, under 5 units
    /// costs 50 and over 15 costs 10.
    /// </summary>
    public float elbowRoom = 5;


    // Use this for initialization
    /// <summary>
    /// This generates the visibility blocks
    /// </summary>
    void Start()
    {
        for (int i = 0; i < amountOfBlocks; i++)
        {
            GameObject go = Instantiate(renderBox, transform.position, transform.rotation);
            go.transform.parent = transform;
            blocks.Add(go);
        }

        // Blocks are children, so these are local offsets. Columns run x = 530, 330 … -470 and
        // rows run y = 260, 60, -140, -340, 200 units apart, matching each block's 200×200 scale.
        float yPos = 260;
        float xPos = 530;
        int index = 0;

        for (int x = 0; x < 4; x++)
        {
            for (int i = 0; i < 6; i++)
            {
                blocks[index].transform.localPosition = new Vector3(xPos, yPos, 0);
                blocks[index].transform.localScale = new Vector3(200, 200, 1.5f);
                xPos -= 200f;
                index++;
            }

            yPos -= 200f;
            xPos = 530f;

        }
    }
    /// <summary>
    /// Use for testing purposes
    /// </summary>
    void Update()
    {
        // Test hook: the O key runs a full scoring pass that includes the ray checks.
        if (Input.GetKeyDown(KeyCode.O))
        {
            GetPercent(true);
        }

        debugDistancePen = Vector3.Distance(transform.position, FindObjectOfType<Control>().transform.position);
    }
    /// <summary>
    /// Gets the percentage of visibility
    /// </summary>
    /// <param name="b">When True it also checks for invisible blockers</param>
    /// <returns></returns>
    public float GetPercent(bool b)
    {
        LayerMask layerMask = 0;

        camera = GameObject.Find("FirstPersonCamera").GetComponent<Camera>();

        float cameraObjectPen = 0;
        List<bool> debugBlocks = new List<bool>();

        //goes through each debug block and checks with raycasts
        //weather it is seeing the target

        if (b)
        {
            foreach (var block in blocks)
            {
                // Casts from each block toward the camera. A block counts only when the first
                // collider hit is the camera's own GameObject, so an obstructed block adds
                // nothing.
                Ray ray = new Ray(block.transform.position, camera.transform.position - block.transform.position);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    Debug.Log(hit.collider.gameObject);

                    if (hit.collider.gameObject == camera.gameObject)
                    {
                        debugBlocks.Add(true);
                    }
                }
            }
        }
        //goes through each block and checks if it is in the camera frustum
        //also does fail effect

        int amountSeen = 0;
        foreach (var block in blocks)
        {
            Plane[] camPlanes = GeometryUtility.CalculateFrustumPlanes(camera);

            // Tests the block's world-space renderer bounds against the camera's six frustum
            // planes, so a block that is only partly on screen still counts.
            if (GeometryUtility.TestPlanesAABB(camPlanes, block.GetComponent<MeshRenderer>().bounds))
            {
                amountSeen++;
                block.GetComponent<Renderer>().material = seen;

            }
            else
            {
                block.GetComponent<Renderer>().material = hidden;
            }
        }

        //Calculations below here

        float percentRendered = (amountSeen * 100 / amountOfBlocks);

        if (b)
        {
            // Maps the visible share inversely onto 0–1. For example, 12 of 24 blocks gives
            // integer 50, which becomes 0.5, and 0 blocks gives 1.
            cameraObjectPen = Mathf.InverseLerp(100, 0, (debugBlocks.Count * 100 / amountOfBlocks));
        }
        else
        {
            cameraObjectPen = 0;
        }

        float distance = Vector3.Distance(transform.position, FindObjectOfType<Control>().transform.position);

        Debug.Log("DISTANCE: " + distance);

        float wrongPos = 0;

        //careful editing below here
        //dont fuck with these penalties

        if (distance < fullScreenDistance - elbowRoom)
        {
            // The checks run in order, so a later match overrides an earlier one. With the
            // defaults, a distance of 22 ends at 60 and a distance of 35 ends at 80.
            wrongPos = 50;
        }
        if (distance > fullScreenDistance + elbowRoom)
        {
            wrongPos = 10;
        }
        if (distance > fullScreenDistance + elbowRoom * 3)
        {
            wrongPos = 25;
        }
        if (distance > (fullScreenDistance * 2))
        {
            wrongPos = 60;
        }
        if (distance > (fullScreenDistance * 3))
        {
            wrongPos = 80;
        }

        // This band uses a fixed 5 instead of elbowRoom and overrides every band above.
        if (distance > fullScreenDistance - 5 && distance < fullScreenDistance + 5)
        {
            wrongPos = 0;
        }

        cameraObjectPen += wrongPos;
        // Integer division earlier truncates: 17 seen gives 1700/24 = 70. That value minus a
        // penalty of 10.5 gives 59.5.
        float percent = (percentRendered - cameraObjectPen);

        if (percent < 0)
        {
            percent = 0;
        }

        Debug.Log("Distance: " + distance + " Percent Rendered: " + percentRendered + " Distance Penalty: " + wrongPos + " Penalty: " + cameraObjectPen + " Total: " + percent);

        if (percent > 50 && distance < 40)
        {
            goodView = true;
        }
        else
        {
            goodView = false;
        }
        return percent;
    }

}
