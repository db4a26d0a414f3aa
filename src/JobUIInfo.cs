/*
 * Label panel that follows a target transform on screen. SetJobInfo sets the cargo name, points
 * the follower at the target and starts the widget fully transparent.
 */
using UnityEngine;

public class JobUIInfo : MonoBehaviour
{
	public UILabel Cargo;
	public UILabel Destination;
	public UILabel Reward;
	public UILabel Distance;

	private UIFollowTarget _ftarget;
	private UIWidget _w;

	public UIWidget Widget
	{
		get { return _w; }
	}

	void Awake()
	{
		_ftarget = GetComponent<UIFollowTarget>();
		_w = GetComponent<UIWidget>();
	}

	void Update()
	{
		IWPlayer ply = IWPlayer.Instance;

		if (ply)
		{
		}
	}

	public void SetJobInfo(Job j, Transform target)
	{
		Cargo.text = j.Name;
		_ftarget.target = target;
		_ftarget.enabled = true;
		Widget.alpha = 0;
	}
}
