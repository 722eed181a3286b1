// Stand-in for NGUI's UIInput (with the members the project's own copy added: IsEnabled, SetActiveColor).
// Keeps its text, fires onChange on each real change and onSubmit when Enter is pressed while it is
// selected. Selection is UICamera.selectedObject. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    public string defaultText = "";
    public Color activeTextColor = Color.white;
    public Color caretColor = new Color(1f, 1f, 1f, 0.8f);

    string _value = "";
    bool _isEnabled = true;

    public string value
    {
        get => _value;
        set
        {
            value = value ?? "";
            if (_value == value) return;
            _value = value;
            EventDelegate.Execute(onChange);
        }
    }

    public bool isSelected
    {
        get => UICamera.selectedObject == gameObject;
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            Collider collider = GetComponent<Collider>();
            if (collider != null) collider.enabled = value;
            if (!value) isSelected = false;
        }
    }

    public void SetActiveColor(Color color)
    {
        activeTextColor = color;
    }

    public void RemoveFocus()
    {
        isSelected = false;
    }

    void Update()
    {
        if (_isEnabled && isSelected && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            EventDelegate.Execute(onSubmit);
    }
}
