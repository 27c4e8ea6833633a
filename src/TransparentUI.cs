/*
 * Clears its mesh, so this Graphic draws nothing but keeps its rect.
 */
using UnityEngine;
using UnityEngine.UI;
public class TransparentUI : Graphic
{
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
