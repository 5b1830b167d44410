/*
 * Puts localized text on either a Unity UI Text or a TextMeshPro component, chosen by the
 * serialized type. Awake caches the matching component and Start writes the string for the
 * serialized key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityText = UnityEngine.UI.Text;

public class LocalizableText : MonoBehaviour
{
    [SerializeField]
    private LocalizableTextType type;
    [SerializeField]
    private StringKey key;

    private UnityText textUI;
    private TextMeshPro textMesh;

    /// <summary>
    /// Only the component that matches the type is fetched; the other field stays null, and SetText
    /// takes the same branch.
    /// </summary>
    private void Awake()
    {
        if (type == LocalizableTextType.TextUI)
        {
            textUI = GetComponent<UnityText>();
        }
        else
        {
            textMesh = GetComponent<TextMeshPro>();
        }
    }

    private void Start()
    {
        SetText(LocalizationProvider.GetString(key));
    }

    /// <summary>
    /// Can also be called later to replace the text with any string, localized or not.
    /// </summary>
    public void SetText(string text)
    {
        if (type == LocalizableTextType.TextUI)
        {
            textUI.text = text;
        }
        else
        {
            textMesh.text = text;
        }
    }
}
