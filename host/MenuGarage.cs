using UnityEngine;

/// <summary>The garage's sheets (vehicles, powertrain with its LCD engine, wheels, paints,
/// accessories), the camera paths to the wheels and accessories, and the item grid prefab.</summary>
public static partial class Scenes
{
    static partial void AddGarageShops(MenuContext m)
    {
        GarageSheet g = m.Garage;
        // A grid item: its label, the Tag the sheet fills, and a tap centres it.
        GameObject item = Runtime.CreatePrefab("MenuItem");
        item.AddComponent<Tag>();
        item.AddComponent<UICenterOnClick>();
        Label(item, "Label");
        g.ToWheelsAnim = CameraPath(m, "ToWheels", 1f);
        g.ToAccessoriesAnim = CameraPath(m, "ToAccessories", 1f);

        // No sheet type of the game lists vehicles: a plain sheet with its way back.
        MenuSheet v = g.VehiclesSheet = Sheet<MenuSheet>(m, "Vehicles");
        v.PrevSheet = g;
        Button(v.Objs[0], "Back", v.OnPrevButton);

        PowertrainSheet pt = ItemSheet<PowertrainSheet>(m, "Powertrain", item, null);
        g.PowerTrain = pt;
        LCDEngine e = pt.Engine = Add<LCDEngine>(pt.Objs[0], "LCD");
        e.Name = Label(e.gameObject, "Name");
        e.Power = Label(e.gameObject, "Power");
        e.Torque = Label(e.gameObject, "Torque");
        e.ShiftTime = Label(e.gameObject, "ShiftTime");
        e.FuelConsumption = Label(e.gameObject, "Consumption");
        e.TankSize = Label(e.gameObject, "Tank");
        g.Wheels = ItemSheet<WheelsSheet>(m, "Wheels", item, g.ToWheelsAnim);
        g.Paints = ItemSheet<PaintsSheet>(m, "Paints", item, null);
        g.Accessories = ItemSheet<AccessorySheet>(m, "Accessories", item, g.ToAccessoriesAnim);
    }

    /// <summary>A shop sheet of the garage: funds, the item grid (centred on a tap) in a scroll panel,
    /// price, buy, store and lock widgets, and back to the garage along the reversed camera path.</summary>
    static T ItemSheet<T>(MenuContext m, string name, GameObject item, CameraPathAnimator anim) where T : CTSMenuSheet
    {
        T s = Sheet<T>(m, name);
        dynamic d = s;
        GameObject p = s.Objs[0];
        Funds(s);
        GameObject grid = Node("Grid", Add<UIPanel>(p, "Scroll").gameObject);
        d.Grid = grid.AddComponent<UIGrid>();
        d.CoC = grid.AddComponent<UICenterOnChild>();
        d.MenuItemPrefab = item;
        d.Garage = m.Garage;
        d.CenteredColor = Color.yellow;
        d.DefaultColor = Color.white;
        d.ItemPrice = Label(p, "Price");
        d.BuySellBtn = Button(p, "Buy", () => d.OnBuySellButton());
        s.BuyIAP = Button(p, "BuyIAP", () => d.OnBuyIAP(), "Store").gameObject;
        s.Locked = Node("Locked", p);
        s.Locked.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { Label(s.Locked, "Text") };
        s.PrevSheet = m.Garage;
        s.PrevAnim = anim;
        s.ReversePrevAnim = true;
        Button(p, "Back", s.OnPrevButton);
        return s;
    }
}
