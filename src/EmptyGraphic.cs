/*
 * A Graphic that builds an empty mesh and ignores material and vertex dirty calls, so it occupies
 * a rect without drawing anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
    public override void SetMaterialDirty() {}
    public override void SetVerticesDirty() {}

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
