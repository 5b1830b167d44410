/*
 * Shows an image panel, and each time it is shown, writes the sprite's texture to a PNG in the
 * downloads folder. It then shows the returned path in the hint. Escape hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrintableImage : MonoBehaviour
{
    [SerializeField]
    private Hint hint;
    private Texture2D texture;

    private void Awake()
    {
        texture = GetComponent<Image>().sprite.texture;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            HideImage();
    }

    public void ShowImage()
    {
        gameObject.SetActive(true);
        SaveImageAndShowHint();
    }

    public void HideImage()
    {
        gameObject.SetActive(false);
    }

    private void SaveImageAndShowHint()
    {
        var path = TextureSaver.SaveTexture(texture, "printable-image.png", FoldersLocator.DownloadsFolderPath);
        hint.Show(string.Format("{0} \"{1}\"", LocalizationProvider.GetString(StringKey.IMAGE_SAVED_TO), path));
    }
}
