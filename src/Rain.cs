using UnityEngine;

/// <summary>
/// Rain of a vehicle: an outside and a cab view of the rain, shown for the camera in use, and the
/// windscreen wipers (0 off, 1 slow, 2 fast).
/// </summary>
public class Rain : MonoBehaviour
{
    public GameObject OutsideRain;
    public GameObject InsideRain;

    private bool _raining;
    private bool _paused;
    private bool _firstPerson;
    private int _wipers;

    public void SetRaining(bool rain, bool firstPerson)
    {
        _raining = rain;
        _firstPerson = firstPerson;
        _paused = false;
        Apply();
    }

    public void Pause()
    {
        _paused = true;
        Apply();
    }

    public void Resume()
    {
        _paused = false;
        Apply();
    }

    public int SwitchWipers()
    {
        _wipers = (_wipers + 1) % 3;
        return _wipers;
    }

    public void SetCameraLocation(bool firstPerson)
    {
        _firstPerson = firstPerson;
        Apply();
    }

    private void Apply()
    {
        bool on = _raining && !_paused;
        if (OutsideRain) OutsideRain.SetActive(on && !_firstPerson);
        if (InsideRain) InsideRain.SetActive(on && _firstPerson);
    }
}
