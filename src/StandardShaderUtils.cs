using UnityEngine;

/// <summary>
/// Switches a Standard-shader material between its render modes, as the shader's own inspector
/// does. Only Transparent is used: the see-through ghost of a building being placed.
/// </summary>
public static class StandardShaderUtils
{
    public enum BlendMode
    {
        Opaque, Cutout, Fade, Transparent
    }

    public static void ChangeRenderMode(Material standardShaderMaterial, BlendMode blendMode)
    {
        standardShaderMaterial.SetFloat("_Mode", (float)blendMode);
        if (blendMode == BlendMode.Transparent)
        {
            // Premultiplied alpha: source One (1), destination OneMinusSrcAlpha (10), no depth
            // writes, drawn in the transparent queue after the opaque geometry.
            standardShaderMaterial.SetInt("_SrcBlend", 1);
            standardShaderMaterial.SetInt("_DstBlend", 10);
            standardShaderMaterial.SetInt("_ZWrite", 0);
            standardShaderMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            standardShaderMaterial.renderQueue = 3000;
        }
    }
}
