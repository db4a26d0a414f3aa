// Stand-in for NGUI's UIGrid, UIScrollView, UICenterOnChild, UICenterOnClick and UIFollowTarget (the UI library): layout only keeps the children's order; nothing moves on screen.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public void Reposition() { }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
        return list;
    }
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback();

    public OnCenterCallback onFinished;
    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        if (!target) return;
        centeredObject = target.gameObject;
        // Runs at once in this stub, while NGUI runs onFinished only when the centering spring
        // comes to rest.
        if (onFinished != null) onFinished();
    }
}

public class UICenterOnClick : MonoBehaviour
{
    void OnClick()
    {
        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
        if (center && center.enabled) center.CenterOn(transform);
    }
}

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
}
