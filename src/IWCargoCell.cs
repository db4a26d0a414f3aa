/*
 * Cell that shows turn arrows for entering and leaving a cargo spot. ShowCargoEntryDirection and
 * ShowCargoExitDirection compare the given direction with the configured right-turn direction and
 * activate either the right or the left arrow. Arrow references left unset are skipped, and
 * OnEnable hides all four.
 */
using UnityEngine;

public class IWCargoCell : IWCell
{
	public IWDirection TurnRightEntry;
	public IWDirection TurnRightExit;
	
	public GameObject EnterTurnRight;
    public GameObject EnterTurnLeft;
    public GameObject ExitTurnRight;
    public GameObject ExitTurnLeft;

    /// <summary>
    /// Both overrides only forward to IWCell.
    /// </summary>
    public override void HideDirectionArrow()
    {
        base.HideDirectionArrow();
    }

    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        base.ShowDirectionArrow(cellentry, cellexit);
    }

    public void ResetDirectionArrows()
    {
        if (EnterTurnLeft)
            EnterTurnLeft.SetActive(false);
        if (EnterTurnRight)
            EnterTurnRight.SetActive(false);
        if (ExitTurnLeft)
            ExitTurnLeft.SetActive(false);
        if (ExitTurnRight)
            ExitTurnRight.SetActive(false);
    }

    public void ShowCargoEntryDirection(IWDirection entry)
    {
		// Any direction other than TurnRightEntry shows the left arrow. Nothing here hides the
		// opposite arrow; ResetDirectionArrows does that.
		if (TurnRightEntry == entry)
		{
            if (EnterTurnRight)
				EnterTurnRight.SetActive(true);
		}
		else
		{
            if (EnterTurnLeft)
				EnterTurnLeft.SetActive(true);
		}
    }

    public void ShowCargoExitDirection(IWDirection exit)
    {
		// Same rule for leaving: only TurnRightExit picks the right arrow.
		if (TurnRightExit == exit)
		{
            if (ExitTurnRight)
				ExitTurnRight.SetActive(true);
		}
		else
		{
            if (ExitTurnLeft)
				ExitTurnLeft.SetActive(true);
		}
    }

    void OnEnable()
    {
        ResetDirectionArrows();
    }
}
