/*
 * Shows frame time and frames per second, smoothed by moving deltaTime 10% toward each new frame
 * time. For example, a steady 0.02 s frame reads 20.0 ms (50 fps).
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    public Text text;

    private float deltaTime;

    private void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float millis = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        text.text = string.Format("{0:0.0} ms ({1:0.} fps)", millis, fps);
    }
}
