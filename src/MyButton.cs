using UnityEngine.UI;

/// <summary>
/// Button of the settings panels; it carries a "Text" label and a "Checked Icon" child that the
/// dialogs update.
/// </summary>
public class MyButton : Button
{
}
