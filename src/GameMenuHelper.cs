/*
 * Holds the inspector references to the in-game HUD buttons, labels and panels, and publishes
 * itself through a static Instance so other code can reach them.
 */
using UnityEngine;

public class GameMenuHelper : MonoBehaviour {

    public UIButton ExitButton;
    public UIButton QuitYes;
    public UIButton QuitNo;
    public UIButton QuitApp;
    public UIButton HelpButton;
    public UIButton DriverCamera;
    public UIButton DevCompleteMission;
    public GameObject QuitConfirm;

    public UILabel CameraName;
    public UIButton Headlights;
    public UIButton GPS;
    public UIButton Trailer;
    public UILabel Debug;
    public JobDestinationUI JobDest;
    public UIButton TakeJobBtn;
    public UILabel RouteDistance;
    public UILabel Funds;
    public UISprite Fuel;
    public UIButton FuelBtn;
    public BuyFuelUI BuyFuel;
    public SimpleGPSUI SimpleGPS;
    public HelpUI Help;
    public RewardUI Reward;
    public GameObject Network;
    public UIButton CruiseControl;
    public UIButton Wipers;
    public UIButton HeadlightBeam;
    public UIButton TollBtn;
    public TollUI Toll;
    public UIButton DitchCargo;
    public UILabel Speed;

	private static GameMenuHelper _instance;

    /// <summary>
    /// Removes any click handlers already on these six buttons, so only handlers added after this
    /// Awake run. Instance then points to the helper that woke most recently.
    /// </summary>
    void Awake()
    {
        ExitButton.onClick.Clear();
        QuitNo.onClick.Clear();
        QuitYes.onClick.Clear();
        QuitApp.onClick.Clear();
        DriverCamera.onClick.Clear();
        DevCompleteMission.onClick.Clear();
        _instance = this;
    }

	public static GameMenuHelper Instance
	{
		get { return _instance; }
	}
}
