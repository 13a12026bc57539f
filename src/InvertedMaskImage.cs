/*
 * Image whose material draws only where the stencil differs from the mask value, so it shows
 * outside a mask. Each read creates a new material copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvertedMaskImage : Image
{
    public override Material materialForRendering
    {
        get
        {
            Material material = Instantiate(base.materialForRendering);

            material.SetInt("_StencilComp", (int) UnityEngine.Rendering.CompareFunction.NotEqual);
            return material;
        }
    }
}
