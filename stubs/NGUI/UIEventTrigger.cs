// Stand-in for NGUI's UIEventTrigger: fires its delegate list when the event system's OnDoubleClick
// message reaches it.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onDoubleClick = new List<EventDelegate>();

    void OnDoubleClick()
    {
        EventDelegate.Execute(onDoubleClick);
    }
}
