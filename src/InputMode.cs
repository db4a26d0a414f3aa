/// <summary>
/// Steering input; the value indexes the scene's PlayerInput components and toggles.
/// </summary>
public enum InputMode { eTilt, eButtons, eSliders }
