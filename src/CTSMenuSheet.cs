using System.Collections.Generic;
using UnityEngine;

// Common sheet for CTS 2.0, includes handling for going to shop and back
public class CTSMenuSheet : MenuSheet
{
	public ShopSheet Shop;
	public UILabel Funds;
	public AddFundsUI AddFunds;
	public GameObject BuyIAP;
	public GameObject Locked;

	public float TransitionTime = 2.0f;

	public CTSMenuSheet ReturnSheet
	{
		get { return _returnSheet; }
		set { _returnSheet = value; }
	}

	public bool SnapCamera
	{
		get { return _snapcamera; }
		set { _snapcamera = value; }
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		
		// update funds
		if(!WelcomeSheet.gbFirstTime)
			UpdateFunds();

		// Set by the sheet we are coming back from. The camera jumps to where this sheet's
		// animation ends, or to the saved pose if there is no animation.
		if (_snapcamera)
		{
			_snapcamera = false;

			if (PrevAnim != null)
			{
				PrevAnim.Seek(PrevAnim.animationTime);
			}
			else
			{
				RestoreCamera();
			}
		}

		if(Locked)
			Locked.SetActive(false);

		if(BuyIAP)		
			BuyIAP.SetActive(false);
	}

	public void UpdateFunds()
	{
		if(Funds == null)
			return;

		Funds.text = "$" + _local.Funds.ToString();

		TweenScale ts = Funds.GetComponent<TweenScale>();
		if (ts)
		{
			ts.ResetToBeginning();
			ts.PlayForward();
		}
	}

	// Event handlers
	public void OnAddFundsBtn()
	{
		AddFunds.Show(_local.AdValue, _local.Ads.IsRewardedVideoReady(), OnFundsIapCallback, OnFundsAdCallback, null);
	}

	void OnFundsIapCallback(object args)
	{
		// do purchase
		string v = args as string;
		if (!string.IsNullOrEmpty(v))
		{
			DoBuyIAP(v);
		}
	}

	void OnFundsAdCallback()
	{
		// show ad
		_local.Ads.ShowRewardedVideo(()=> { DoBuyAd(); });
	}

	private void DoBuyAd()
	{
		Dictionary<string, object> vars = new Dictionary<string, object>();
		vars.Add("id", _local.ActiveProfile.ID);
		// The server returns a new token with each reward, and the next ad request has to send it.
		// That is why a token error asks for a restart.
		vars.Add("token", _local.Token);
		_api.SendRequest("/ad/", vars, OnBuyAdCompleted, null);
	}

	private void OnBuyAdCompleted(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			int funds = SSTools.GetDictInt("funds", r.Dict);
			// The amount shown is the difference between the new server funds and the local funds,
			// taken before the local value is overwritten.
			_manager.Notification.Add((funds - _local.Funds).ToString() + " added!", true);

			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			_local.Token = SSTools.GetDictString("token", r.Dict);

			UpdateFunds();
		}
		else if (r.Error == "errToken")
		{
			_manager.Notification.Add("Transaction failed! Please restart the game!", true);
		}
		else
		{
			_manager.Notification.Add(r.Error, true);
		}
	}

	protected void DoBuyIAP(string id)
	{
		if (string.IsNullOrEmpty(id))
			return;

		IAPManager.Instance.InitiatePurchase(id);
	}

	void SaveCamera()
	{
		_campos = Camera.main.transform.position;
		_camrot = Camera.main.transform.rotation;
	}

	void RestoreCamera()
	{
		Camera.main.transform.position = _campos;
		Camera.main.transform.rotation = _camrot;
	}

	// Event handlers

	// Go to the shop
	public void OnOpenShop()
	{
		// With no entry animation there is no pose to seek back to, so the camera is saved here
		// and restored on return.
		if (PrevAnim == null)
		{
			SaveCamera();
		}

		Shop.SnapCamera = true;
		Shop.ReturnSheet = this; // return to this sheet

		// highlight item relevant to this sheet
		Shop.DefaultItem = GetActiveIAPItem();

		// go to next sheet
		_manager.ActivateSheet(Shop, true, 0.0f);

	}

	// Go to previous sheet
	public override void OnPrevButton()
	{
		// Returning from shop, snap camera back to this sheet
		if (ReturnSheet != null)
		{
			ReturnSheet.SnapCamera = true;
			_manager.ActivateSheet(ReturnSheet, true, 0.0f);
			// Cleared so that a later back press from the shop takes the normal previous-sheet
			// route.
			ReturnSheet = null;
		}
		else if (PrevAnim != null)
		{
			// wait for anim to finish
			if(_manager.ActivateSheet(PrevSheet, false, PrevAnim.animationDuration))
			{
				if(ReversePrevAnim)
					PrevAnim.PlayReverse();
				else
					PrevAnim.PlayForward();
			}
		}
		else
		{
			_manager.ActivateSheet(PrevSheet, false, TransitionTime);
		}
	}

	// Go to next sheet
	public override void OnNextButton()
	{
		if (NextAnim != null)
		{
			// wait for anim to finish
			if (_manager.ActivateSheet(NextSheet, false, NextAnim.animationDuration))
			{
				if(ReverseNextAnim)
					NextAnim.PlayReverse();
				else
					NextAnim.PlayForward();
			}
		}
		else
		{
			_manager.ActivateSheet(NextSheet, false, TransitionTime);
		}
	}

	// return the active item in the shop when coming from this sheet
	protected virtual string GetActiveIAPItem()
	{
		return "com.jallerel.cts.12k";
	}

	// Called when an iap purchase is completed 
	public virtual void OnBuyIAPCompleted(APIResponse r)
	{

	}

	CTSMenuSheet _returnSheet;
	bool _snapcamera;
	Vector3 _campos;
	Quaternion _camrot;
}
