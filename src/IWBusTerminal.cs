/*
 * Cell with four turn-arrow objects for entering and leaving a terminal; it hides all four each
 * time it is enabled.
 */
using UnityEngine;

public class IWBusTerminal : IWCell
{
    public GameObject EnterTurnRight;
    public GameObject EnterTurnLeft;
    public GameObject ExitTurnRight;
    public GameObject ExitTurnLeft;

    public void ResetDirectionArrows()
    {
        EnterTurnLeft.SetActive(false);
        EnterTurnRight.SetActive(false);
        ExitTurnLeft.SetActive(false);
        ExitTurnRight.SetActive(false);
    }

    void OnEnable()
    {
        ResetDirectionArrows();
    }
}
