using UnityEngine;

/// <summary>The driving controls and parts (placeholder art): the tilt input with its pedal buttons,
/// and on each vehicle prefab what VehicleInputManager and TurnSignals bind: the indicator
/// materials, the horn, the steering wheel and the dashboard read-out in the cab, the headlamp
/// flares and the follow camera's settings.</summary>
public static partial class Scenes
{
    static PlayerInput Tilt(GameObject ui)
    {
        TiltPlayerInput t = Add<TiltPlayerInput>(ui, "Tilt");
        t.AccelObject = Node("Accel", t.gameObject);
        t.BrakeObject = Node("Brake", t.gameObject);
        return t;
    }

    public static void DrivingParts(GameObject go, VehicleInputManager vim)
    {
        TurnSignals ts = go.AddComponent<TurnSignals>();
        ts.DirLeftMat = new Material(Shader.Find("Standard")) { name = "DirLeft" };
        ts.DirRightMat = new Material(Shader.Find("Standard")) { name = "DirRight" };
        vim.HornAudio = Add<AudioSource>(go, "Horn");
        GameObject cab = vim.InteriorObjects[0];
        Add<SteeringWheel>(cab, "SteeringWheel");
        vim.Dashboard = Add<VehicleDashboard>(cab, "Dashboard");
        vim.Dashboard.gameObject.AddComponent<NumberDisplay>().Label = Label(vim.Dashboard.gameObject, "Speed");
        foreach (GameObject lamp in vim.Headlamps) lamp.GetComponent<Light>().flare = new Flare { name = lamp.name };
        vim.DrivingCameras[2].gameObject.AddComponent<CameraSettings>().HeightRatio = 0.3f;
    }
}
