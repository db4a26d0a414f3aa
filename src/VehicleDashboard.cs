/*
 * Turns the tachometer, speedometer and fuel needles about their local Z axis by offsets
 * proportional to the drivetrain's rpm, displayed speed and first tank's fill level. It shows the
 * rounded speed on an optional number display and swaps the turn-signal materials into the
 * renderer.
 */
using UnityEngine;

public class VehicleDashboard : MonoBehaviour
{
	public Transform TachNeedle;
	public Transform SpeedoNeedle;
	public Transform FuelNeedle;

	public float TachMaxRot;
	public float SpeedoMaxRot;
	public float FuelMaxRot;

	public float TachMax = 6000;
	public float SpeedoMax = 120;

	public int LeftTurnSignalSlot;
	public int RightTurnSignalSlot;

	private Drivetrain _drivetrain;

	private Vector3 _TachRot;
	private Vector3 _SpeedoRot;
	private Vector3 _FuelRot;

	private NumberDisplay _lcd;


    public void Initialize(Material left, Material right)
    {
        Material[] mats = GetComponent<Renderer>().sharedMaterials;
        {
            // A negative slot leaves that material unchanged.
            if (LeftTurnSignalSlot >= 0)
                mats[LeftTurnSignalSlot] = left;
            if (RightTurnSignalSlot >= 0)
                mats[RightTurnSignalSlot] = right;
        }
        GetComponent<Renderer>().sharedMaterials = mats;
    }

	void Start()
	{
		_drivetrain = GetComponentInParent<Drivetrain>();
		
		if (TachNeedle)
		{
			// Rest angles are captured once. Update adds its offsets to these, not to the current
			// angle.
			_TachRot = TachNeedle.localEulerAngles;
		}
		if (SpeedoNeedle)
		{
			_SpeedoRot = SpeedoNeedle.localEulerAngles;
		}
		if (FuelNeedle)
		{
			_FuelRot = FuelNeedle.localEulerAngles;
		}
		_lcd = GetComponent<NumberDisplay>();
	}

	void Update()
	{
		if (TachNeedle)
		{
			Vector3 vec = _TachRot;
			// Lerp clamps its fraction to 0..1, so values above TachMax hold the needle at
			// TachMaxRot. For example, 3000 of 6000 rpm with a 240 degree maximum adds 120
			// degrees.
			vec.z += Mathf.Lerp(0, TachMaxRot, _drivetrain.rpm / TachMax);

			TachNeedle.localEulerAngles = vec;
		}
		if (SpeedoNeedle)
		{
			Vector3 vec = _SpeedoRot;
			vec.z += Mathf.Lerp(0, SpeedoMaxRot, _drivetrain.FakeVeloKmh / SpeedoMax);
			SpeedoNeedle.localEulerAngles = vec;
		}
		if (FuelNeedle && _drivetrain.fuelTanks.Length > 0)
		{
			Vector3 vec = _FuelRot;
			FuelTank f = _drivetrain.fuelTanks[0];
			vec.z += Mathf.Lerp(0, FuelMaxRot, f.currentFuel / f.tankCapacity);
			FuelNeedle.localEulerAngles = vec;
		}
		
		if (_lcd)
		{
			_lcd.Number = Mathf.RoundToInt(_drivetrain.FakeVeloKmh);
		}
	}

	public void ShowNeedles(bool show)
	{
		if (TachNeedle)
			TachNeedle.gameObject.SetActive(show);
		if (SpeedoNeedle)
			SpeedoNeedle.gameObject.SetActive(show);
		if (FuelNeedle)
			FuelNeedle.gameObject.SetActive(show);
		
		// Disabling the component also stops Update from moving the needles.
		enabled = show;
	}
}
