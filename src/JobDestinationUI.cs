/*
 * Job destination picker panel. Initialize fills a grid with one pooled toggle row per destination
 * and preselects the first one. The next Update lays out the grid, and a coroutine then resets the
 * scroll view and fades the panel in. OnSelectionChanged tracks the chosen destination. OnTakeJob
 * passes the job, that destination, the cargo center and the cargo to the game manager;
 * OnCancelJob just closes the panel. Both give camera control back to the player, which Initialize
 * had taken away.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JobDestinationUI : MonoBehaviour
{
	public GameObject DestinationPrefab;
	public UILabel Description;
	public UILabel Weight;
	public UIGrid Grid;
	public Color HeavyColor;
	public Color MediumColor;
	public Color SelectedColor;
	public Color DeselectedColor;

	public Transform CacheParent;

	/// <summary>
	/// Set by Initialize so that the layout work runs in the next Update, once the new rows exist.
	/// </summary>
	private bool _init = false;
	private UIToggle _selected = null;
	/// <summary>
	/// Maps a company name to a sprite name; filled on first access through CompanyToIcon.
	/// </summary>
	private Dictionary<string, string> _comp2icon = new Dictionary<string, string>();

	private CTSGameManager _cgm;

	private Job _job;
	private IWCargoCenter _cc;
	private CargoBase _cb;
	/// <summary>
	/// The destination currently chosen; OnTakeJob needs it to be non-null, so the job must have at
	/// least one destination.
	/// </summary>
	private JobDestination _jd;

	public Job Job
	{
		get { return _job; }
	}

	public JobDestination JobDestination
	{
		get { return _jd; }
	}

	private Dictionary<string, string> CompanyToIcon
	{
		get
		{
			if (_comp2icon.Count == 0)
			{
				_comp2icon.Add("Joe's Machinery", "joes_machinery_logo");
				_comp2icon.Add("Easy Materials", "easy_materials_logo");
				_comp2icon.Add("Flints Food & Drinks", "flints_food_and_drinks_logo");
				_comp2icon.Add("Epic Logistics", "epic_logistics_logo");
				_comp2icon.Add("Nice Construction", "nice_construction_logo");
				_comp2icon.Add("Trier Petroleum", "trier_petroleum_logo");
				_comp2icon.Add("Fruity Fruits CO", "FuityFruits_co_logo");
				_comp2icon.Add("Fast Cars Dealership", "fast_cars_dealership_logo");
				_comp2icon.Add("Alfred Farms", "alfred_farms_logo");
				_comp2icon.Add("CTS Logistics", "CTS_logistics_logo");
				_comp2icon.Add("Sparky Electronics", "Sparky_electronics_logo");
				_comp2icon.Add("Luigi's Vehicles", "Luigis_vehicles_logo");
				_comp2icon.Add("Vato Home Electronics", "Vato_Home_electronics_logo");
				_comp2icon.Add("Muddy Tipper CO", "Muddy_Tipper_CO_logo");
				_comp2icon.Add("UnderHill Logistics", "Underhill_logistics_logo");
				_comp2icon.Add("Ger Highway CO", "Ger_highway_CO_logo");
				_comp2icon.Add("Custom Cars CO", "Custom_Cars_CO_logo");
			}

			return _comp2icon;
		}
	}

	public string FindSpriteName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return "Empty";
		}

		int idx = name.IndexOf(":");

		// Text after the first colon is used, without leading spaces; for example "Depot: Name"
		// looks up "Name". A colon at index 0 is not stripped, and unknown names give the "Empty"
		// sprite.
		if (idx > 0)
		{
			name = name.Substring(idx + 1).TrimStart();
		}

		if (CompanyToIcon.ContainsKey(name))
		{
			return CompanyToIcon[name];
		}

		return "Empty";
	}

	void Update()
	{
		if (_init)
		{
			// Cleared first, so this layout pass runs only once for each Initialize.
			_init = false;

			NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
			
			Grid.Reposition();

			if (_selected)
			{
				// Setting the value raises onChange, which runs OnSelectionChanged and colors the
				// preselected row.
				_selected.value = true;
			}

			StartCoroutine(ResetScrollview());
		}
	}

	IEnumerator ResetScrollview()
	{
		// Waits two frames so the grid and anchors have settled before the scroll view is reset
		// and the fade-in starts.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		Grid.GetComponentInParent<UIScrollView>().ResetPosition();

		TweenAlpha tw = GetComponent<TweenAlpha>();

		tw.from = 0;
		tw.to = 1;
		tw.enabled = true;
	}

	public void Initialize(Job j, IWCargoCenter cc, CargoBase cb)
	{
		if (_cgm == null)
		{
			_cgm = GameManager.Instance() as CTSGameManager;
		}

		_job = j;
		_cc = cc;
		_cb = cb;

		// Returns the previous rows to the cache and clears _selected so the first new row becomes
		// the default.
		Clear();

		Weight.text = j.Weight.ToString() + "kg";

		// 10000 kg or more uses HeavyColor, 5000 to 9999 kg MediumColor, and anything lighter
		// white; for example 7500 kg is medium.
		if (j.Weight >= 10000)
		{
			Weight.color = HeavyColor;
		}
		else if (j.Weight >= 5000)
		{
			Weight.color = MediumColor;
		}
		else
		{
			Weight.color = Color.white;
		}

		Description.text = "'" + j.Name + "' to:";

		foreach (JobDestination jd in j.Destinations)
		{
			GameObject go = _cgm.CreateCacheObject("jd", DestinationPrefab, Vector3.zero, Quaternion.identity);

			// Assigning parent keeps the world pose, so local position, rotation and scale are
			// reset to sit cleanly in the grid.
			go.transform.parent = Grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			
			// Widget slots: 0 is the logo sprite, 1 the name, 2 the distance and 3 the reward. The
			// distance is Simpledistance times 60 divided by 10, so 5 shows as "30km".
			WidgetHelper wh = go.GetComponent<WidgetHelper>();

			(wh.Widgets[0] as UISprite).spriteName = FindSpriteName(jd.Name);
			(wh.Widgets[1] as UILabel).text = jd.Name;
			(wh.Widgets[2] as UILabel).text = (jd.Simpledistance * 60 / 10).ToString() + "km";
			(wh.Widgets[3] as UILabel).text = "$" + jd.Reward.ToString();

			Tag t = go.GetComponent<Tag>();

			t.IntValue = jd.Idx;
			t.ObjectValue = jd;

			UIToggle toggle = go.GetComponent<UIToggle>();

			// Pooled rows keep their old handlers, so they are cleared before OnSelectionChanged
			// is added again.
			toggle.onChange.Clear();
			toggle.onChange.Add(new EventDelegate(OnSelectionChanged));

			if (_selected == null)
			{
				_selected = toggle;
				_jd = jd;
			}
		}

		VehicleInputManager vim = _cgm.VIM;

		if (vim)
		{
			// Camera control is off while the panel is open; OnTakeJob and OnCancelJob turn it
			// back on.
			vim.CameraScript.enabled = false;
		}

		gameObject.SetActive(true);
		_init = true;
	}

	public void OnSelectionChanged()
	{
		UIToggle toggle = UIToggle.current;

		if (toggle.value)
		{
			toggle.GetComponent<UISprite>().color = SelectedColor;
			_jd = toggle.GetComponent<Tag>().ObjectValue as JobDestination;
		}
		else
		{
			toggle.GetComponent<UISprite>().color = DeselectedColor;
		}
	}

	public void OnTakeJob()
	{
		gameObject.SetActive(false);

		_job.DestinationCompany = _jd.Name;
		_job.DestinationCompanyIcon = FindSpriteName(_jd.Name);
		_cgm.OnTakeJobDestination(_job, _jd, _cc, _cb);

		VehicleInputManager vim = _cgm.VIM;

		if (vim)
		{
			vim.CameraScript.enabled = true;
		}
	}

	public void OnCancelJob()
	{
		gameObject.SetActive(false);

		VehicleInputManager vim = _cgm.VIM;

		if (vim)
		{
			vim.CameraScript.enabled = true;
		}
	}

	private void Clear()
	{
		_selected = null;

		TweenAlpha tw = GetComponent<TweenAlpha>();

		tw.from = 0;
		tw.to = 1;
		tw.enabled = false;

		List<Transform> children = new List<Transform>();

		// Children are copied first because changing their parent inside this loop would shift the
		// child indexes.
		for (int i = 0; i < Grid.transform.childCount; i++)
		{
			Transform t = Grid.transform.GetChild(i);

			children.Add(t);
		}

		foreach (Transform t in children)
		{
			_cgm.ReleaseCacheObject("jd", t.gameObject);

			t.parent = CacheParent;
		}
	}
}
