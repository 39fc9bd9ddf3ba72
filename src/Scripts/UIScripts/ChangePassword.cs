/*
 * Validates a new password from two input fields and submits it. Each check returns true on an
 * error and hands back a message identifier. ShowErrorScreen shows the error box only then and
 * replaces the text on every call. SetPassword runs both checks, and only when they pass sends the
 * password, clears the connected drone type and swaps the finish panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangePassword : MonoBehaviour
{
    delegate bool ErrorChecker(out string msg);

    const int PASSWORD_LENGTH = 8;

    [Header("Input")]
    [SerializeField]
    UnityEngine.UI.InputField m_InputField;

    [SerializeField]
    UnityEngine.UI.InputField m_ConfirmInputField;

    [Header("Error Message")]
    [SerializeField]
    UnityEngine.GameObject m_ErrorBox;

    [SerializeField]
    UnityEngine.UI.Text m_ErrorText;

    [Header("On Finish")]
    [SerializeField]
    UnityEngine.GameObject m_HideOnFinish;

    [SerializeField]
    UnityEngine.GameObject m_ShowOnFinish;

    MainMenuController mmController;

    [SerializeField]
    string m_Not8Chars = "TXT_Error1";

    [SerializeField]
    string m_ConfirmMismatch = "TXT_Error2";

    //---Properties---

    public bool passwordHasBeenEntered { get; private set; }

    //--Events---

    void Awake()
    {
        passwordHasBeenEntered = false;
    }

    void OnEnable()
    {
        mmController = GameObject.FindObjectOfType<MainMenuController>();
    }

    public void InputFieldValueChanged(string s)
    {
    }

    public void InputFieldOnEndEdit(string s)
    {
        ShowErrorScreen(new ErrorChecker(CheckInputErrors));
    }

    public void ConfirmFieldValueChanged(string s)
    {
    }

    public void ConfirmFieldOnEndEdit(string s)
    {
        ShowErrorScreen(new ErrorChecker(CheckConfirmErrors));
    }

    public void SetPassword()
    {
        if (ShowErrorScreen(new ErrorChecker(CheckAllErrors)))
        {
            return;
        }

        string password = m_InputField.text;
        // The checks have passed at this point, so the text is exactly 8 characters and matches
        // the confirmation.
        JSONInstance.GetInstance().Call_setPassword(password);

        ConnectedDroneType.type = ConnectedDroneType.EType.None;

        m_HideOnFinish.SetActive(false);
        m_ShowOnFinish.SetActive(true);
        passwordHasBeenEntered = true;
    }

    bool ShowErrorScreen(ErrorChecker check)
    {
        string streamingAssetText;
        bool displayErrorText = check(out streamingAssetText);

        m_ErrorBox.SetActive(displayErrorText);
        // On success the message is empty, so the text is cleared as the box hides.
        m_ErrorText.text = streamingAssetText;

        return displayErrorText;
    }

    /// <summary>
    /// Length is checked before the match, so only one message shows: "abc" with a different
    /// confirmation reports m_Not8Chars.
    /// </summary>
    bool CheckAllErrors(out string message)
    {
        if (CheckInputErrors(out message))
        {
            return true;
        }
        if (CheckConfirmErrors(out message))
        {
            return true;
        }
        message = string.Empty;
        return false;
    }

    bool CheckInputErrors(out string message)
    {
        // Exact length, not a minimum: 7 or 9 characters both fail.
        if (m_InputField.text.Length != PASSWORD_LENGTH)
        {
            message = m_Not8Chars;
            return true;
        }
        message = string.Empty;
        return false;
    }

    bool CheckConfirmErrors(out string message)
    {

        if (m_InputField.text != m_ConfirmInputField.text)
        {
            message = m_ConfirmMismatch;
            return true;
        }
        message = string.Empty;
        return false;
    }
}
