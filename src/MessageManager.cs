using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Modal messages: queued and shown one at a time in the MessageUI. Its button closes the shown
/// message, runs its callback and shows the next one.
/// </summary>
public class MessageManager : MonoBehaviour
{
    public MessageUI UI;

    // Each entry: text, button caption, onClose, onOther.
    private Queue<object[]> _queue = new Queue<object[]>();
    private static MessageManager _instance;

    public static MessageManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    public void AddMessage(string text, string button, SSTools.Callback onClose = null, SSTools.Callback onOther = null)
    {
        _queue.Enqueue(new object[] { text, button, onClose, onOther });
        if (_queue.Count == 1)
            ShowFirst();
    }

    // Called by the MessageUI; other is true for its second button.
    public void Close(bool other)
    {
        if (_queue.Count == 0)
            return;
        object[] m = _queue.Dequeue();
        if (_queue.Count > 0)
            ShowFirst();
        else
            UI.Hide();
        SSTools.Callback callback = m[other ? 3 : 2] as SSTools.Callback;
        if (callback != null)
            callback();
    }

    void ShowFirst()
    {
        object[] m = _queue.Peek();
        UI.Show((string)m[0], (string)m[1], m[3] != null);
    }
}
