/*
 * Displays one editable float field: SetValue writes the value into fieldInfo on target through
 * reflection, then shows it in valueText.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CheatRowWidget : MonoBehaviour
{
	public TMP_Text nameText;
	public TMP_Text valueText;
	public Slider slider;

	public Object target;
	public FieldInfo fieldInfo;

    public void SetValue(float value)
    {
        fieldInfo.SetValue(target, value);
		valueText.text = value.ToString();
    }
}
