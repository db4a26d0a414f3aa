// Stand-in for NGUI's EventDelegate (the UI library): a parameterless callback kept in event lists.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    Callback _call;

    public EventDelegate(Callback call) { _call = call; }

    public void Execute() { if (_call != null) _call(); }

    /// <summary>Runs a copy of the list, so handlers may add or remove entries.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray()) if (d != null) d.Execute();
    }
}
