/*
 * AddStoreSheets builds the hidden fuel and add-funds dialogs and the shop and challenge sheets,
 * and links them from Welcome. It then gives every CTSMenuSheet under Sheets the add-funds dialog
 * and the shop. That last loop only reaches sheets that already exist, so BuildMenu calls this
 * after the options and garage builders. The pack buttons read Catalogue.Data, which
 * Catalogue.Build fills first.
 */
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The fuel and add-funds dialogs, the shop and challenge sheets, and the
    /// Welcome sheet's links to them. Every CTSMenuSheet gets the add-funds dialog and the shop.</summary>
    static partial void AddStoreSheets(MenuContext m)
    {
        WelcomeSheet w = m.Welcome;
        // The dialogs start inactive, and their panels fade from alpha 0 to 1 when the tween
        // plays.
        BuyFuelUI bf = w.BuyFuel = Fader(m.UIRoot, "BuyFuel", 0f, 1f, false).gameObject.AddComponent<BuyFuelUI>();
        bf.AmountLbl = Label(bf.gameObject, "Amount");
        bf.PayLbl = Button(bf.gameObject, "Buy", bf.OnBuy).GetComponentInChildren<UILabel>(true);
        bf.AdLbl = Button(bf.gameObject, "Ad", bf.OnAd).GetComponentInChildren<UILabel>(true);
        Button(bf.gameObject, "Cancel", bf.OnCancel);

        // One pack button per funds product, named after its store id.
        AddFundsUI af = Fader(m.UIRoot, "AddFunds", 0f, 1f, false).gameObject.AddComponent<AddFundsUI>();
        // Only products that grant funds get a button, named by store id and in catalogue order;
        // every one of them calls the same BuyFunds.
        af.BuyFundsBtn = Catalogue.Data.iap.Where(p => p.funds > 0).Select(p => Button(af.gameObject, p.id, af.BuyFunds).gameObject).ToArray();
        af.AdsLbl = Button(af.gameObject, "Ad", af.BuyAds).GetComponentInChildren<UILabel>(true);
        Button(af.gameObject, "Cancel", af.OnBuyCancel);

        ShopSheet shop = Sheet<ShopSheet>(m, "Shop");
        w.ShopSheet = shop;
        shop.PrevSheet = w;
        shop.PrevAnim = w.ShopAnim = CameraPath(m, "ToShop", 1f);
        shop.ReversePrevAnim = true;
        GameObject p = shop.Objs[0];
        Funds(shop);
        shop.Grid = Add<UIGrid>(Node("Scroll", p), "Grid");
        shop.CoC = shop.Grid.gameObject.AddComponent<UICenterOnChild>();
        GameObject item = Runtime.CreatePrefab("Product");
        item.AddComponent<Tag>();
        item.AddComponent<UICenterOnClick>();
        Label(item, "Title");
        shop.MenuItemPrefab = item;
        shop.CenteredColor = Color.green;
        shop.DefaultColor = Color.white;
        shop.ItemPrice = Label(p, "Price");
        shop.BuyBtn = Button(p, "Buy", shop.OnBuyButton);
        Button(p, "Back", shop.OnPrevButton);

        ChallengeSheet c = Sheet<ChallengeSheet>(m, "Challenge");
        w.ChallengeSheet = c;
        c.PrevSheet = w;
        c.PrevAnim = w.ChallengeAnim = CameraPath(m, "ToChallenge", 1f);
        c.ReversePrevAnim = true;
        p = c.Objs[0];
        Funds(c);
        c.ObjectiveName = Label(p, "Objective");
        c.VehicleName = Label(p, "Vehicles");
        c.CargoName = Label(p, "Cargo");
        c.TimeName = Label(p, "Remaining");
        c.MyReward = Label(p, "Reward");
        // The slider's widget is 208 high: reward labels sit along 200 of it.
        c.ChallengeSlider = Slider(p, "Slider", null);
        c.ChallengeSlider.gameObject.AddComponent<UISprite>().height = 208;
        c.MyValue = Sprite(c.ChallengeSlider.gameObject, "Me", Color.yellow);
        c.MyResult = Label(c.MyValue.gameObject, "Value");
        GameObject reward = Runtime.CreatePrefab("Reward");
        // The reward prefab's WidgetHelper lists its Money and Value labels, in that order.
        reward.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { Label(reward, "Money"), Label(reward, "Value") };
        c.RewardPrefab = reward;
        Button(p, "Back", c.OnPrevButton);

        // includeInactive is true, so sheets are found even on inactive objects; ShopSheet is
        // itself a CTSMenuSheet, so the shop also points at itself.
        foreach (CTSMenuSheet s in m.Sheets.GetComponentsInChildren<CTSMenuSheet>(true))
        {
            s.AddFunds = af;
            s.Shop = shop;
        }
    }
}
