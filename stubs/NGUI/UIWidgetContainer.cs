// Stand-in for NGUI's UIWidgetContainer: the common base of the interactive widgets.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
