/*
 * A tool gizmo that adds nothing to what ToolGizmo supplies.
 */
using UnityEngine;

public sealed class FineRotationTool : ToolGizmo
{
}
