/*
 * Draws a camera into a RenderTexture sized to the screen times a scale factor and shows it
 * through a RawImage. The scale and anti-aliasing sample count are restored from the option keys
 * at start, and each later change rebuilds the texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureRenderController : MonoBehaviour
{
    public Camera renderCamera;
    public RawImage rawImage;
    private RenderTexture renderTexture;

    private int antiAliasing = 1;
    private float currentScale = 1;

    private void Start()
    {
        // Load settings
        antiAliasing = PlayerPrefs.GetInt("Settings_2", 1);
        // Turns the stored dropdown index into a sample count with the same mapping OptionWindow
        // uses: 0 gives 1, 1 gives 2, 2 gives 4, and any other gives 8.
        antiAliasing = antiAliasing == 0 ? 1 : (antiAliasing == 1 ? 2 : (antiAliasing == 2 ? 4 : 8));
        SetTexture(PlayerPrefs.GetFloat("Settings_12", 1));
    }

    public void SetAntiAliasing(int aa) {
        antiAliasing = aa;
        // Rebuilds the texture at the current scale so that the new sample count is used.
        SetTexture(currentScale);

        
    }

    public void SetTexture(float scale) {
        currentScale = scale;
        // The texture it replaces is destroyed, so its memory is freed.
        if (renderTexture != null)
            Destroy(renderTexture);
        // For example, a 1920x1080 screen at scale 0.75 gives a 1440x810 texture with a 24-bit
        // depth buffer.
        renderTexture = new RenderTexture(Mathf.RoundToInt(Screen.width * scale), Mathf.RoundToInt(Screen.height * scale), 24);
        renderTexture.antiAliasing = antiAliasing;
        // Both the camera target and the displayed image must point at the new texture, or the
        // destroyed one would still be referenced.
        renderCamera.targetTexture = renderTexture;
        rawImage.texture = renderTexture;

    }
    // Update is called once per frame
    void Update()
    {
    }
}
