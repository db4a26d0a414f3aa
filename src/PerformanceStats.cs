using UnityEngine;

/// <summary>
/// Frame rate averaged over about half a second of real time, shown in StatsLabel when ShowStats
/// is on.
/// </summary>
public class PerformanceStats : MonoBehaviour
{
    public UILabel StatsLabel;
    public bool ShowStats;

    private float _time;
    private int _frames;

    public float FPS { get; private set; }

    void Update()
    {
        _time += Time.unscaledDeltaTime;
        _frames++;
        if (_time < 0.5f)
            return;
        FPS = _frames / _time;
        _time = 0f;
        _frames = 0;
        if (ShowStats)
            StatsLabel.text = Mathf.RoundToInt(FPS) + " FPS";
    }
}
