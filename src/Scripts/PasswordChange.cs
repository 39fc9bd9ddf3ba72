/*
 * Drives a three-stage password change panel. StartChange shows stage two in place of stage one.
 * While stage two is active, Update checks both text fields each frame and sets canApplyChange.
 * ApplyChange then sends the confirmed text through JSONInstance and shows stage three.
 */
using UnityEngine;
using UnityEngine.UI;

public class PasswordChange : MonoBehaviour
{

    public GameObject stageOne;
    public GameObject stageTwo;
    public GameObject stageThree;

    public Color defaultColour;
    public Color okColour;

    public Image newOK;
    public Image confirmOK;

    public Text newPassword;
    public Text confirmPassword;

    public bool canApplyChange;
    // Use this for initialization
    void Start()
    {

    }

    public void StartChange()
    {
        stageOne.SetActive(false);
        stageTwo.SetActive(true);

    }

    // Update is called once per frame
    void Update()
    {
        if (stageTwo.activeInHierarchy)
        {
            if (newPassword.text.Length > 4)
            {
                newOK.color = okColour;
            }
            else
            {
                newOK.color = defaultColour;
            }

            // Contains plus equal length means the texts are identical. For example, "abcde" and
            // "abcde" pass, while "abcd" fails the length rule.
            if (confirmPassword.text.Contains(newPassword.text) &&
                newPassword.text.Length > 4 &&
                confirmPassword.text.Length == newPassword.text.Length)
            {
                confirmOK.color = okColour;
                canApplyChange = true;
            }
            else
            {
                confirmOK.color = defaultColour;
                canApplyChange = false;
            }
        }
    }

    public void ApplyChange()
    {
        // The flag is refreshed only while stage two is active, so it keeps its last value
        // otherwise.
        if (canApplyChange)
        {
            JSONInstance.GetInstance().Call_setPassword(confirmPassword.text);
            stageTwo.SetActive(false);
            stageThree.SetActive(true);
        }
    }
}
