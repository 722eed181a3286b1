/*
 * Drives the two buttons that open the base and part choice lists of an Emitter or Remover, and
 * places those lists beside the buttons. Show takes the choices from the first selected component,
 * relabels the buttons for emitting or removing, and fills both CMPartToEmitViewNG lists. Each
 * hover handler hides the other submenus through the context menu and then shows its own list.
 * Update keeps both buttons enabled only while choices exist and the component is in operating
 * mode 0.
 */
using UnityEngine;

public class CMItemChoiceView : MonoBehaviour
{
    private Emitter _emitter;
    private Remover _remover;
    private ItemChoices _choices;

    private CMPartToEmitViewNG _baseView;
    private UIWidget _baseViewBackground;

    private CMPartToEmitViewNG _partView;
    private UIWidget _partViewBackground;

    private UIButton _baseButton;
    private UIButton _partButton;

    private UILocalize _baseLoc;
    private UILocalize _partLoc;

    private const string BaseToEmitKey = "$CM_EmitterView_BaseToEmitBUTTON";
    private const string PartToEmitKey = "$CM_EmitterView_PartToEmitBUTTON";
    private const string BaseToRemoveKey = "$CM_EmitterView_BaseToRemoveBUTTON";
    private const string PartToRemoveKey = "$CM_EmitterView_PartToRemoveBUTTON";

    private void Awake()
    {
        // The two list views are looked up under this view's grandparent, not under this view.
        Transform parent = transform.parent.parent;

        _baseView = parent.Find("BaseToEmitView").GetComponent<CMPartToEmitViewNG>();
        _partView = parent.Find("PartToEmitView").GetComponent<CMPartToEmitViewNG>();

        _baseViewBackground = _baseView.GetComponent<UIWidget>();
        _partViewBackground = _partView.GetComponent<UIWidget>();

        _baseButton = transform.Find("BaseToEmitButton").gameObject.GetComponent<UIButton>();
        _partButton = transform.Find("PartToEmitButton").gameObject.GetComponent<UIButton>();

        _baseLoc = transform.Find("BaseToEmitButton/NameLabel").gameObject.GetComponent<UILocalize>();
        _partLoc = transform.Find("PartToEmitButton/NameLabel").gameObject.GetComponent<UILocalize>();
    }

    private void Update()
    {
        // An Emitter takes precedence; the Remover is checked only when no Emitter is found.
        bool emitterMode = _emitter ? _emitter.CurrentOperatingMode == 0 : _remover && _remover.CurrentOperatingMode == 0;
        _baseButton.isEnabled = _choices != null && emitterMode;
        _partButton.isEnabled = _choices != null && emitterMode;
    }

    public void Show()
    {
        _emitter = Context.ComponentIOs[0].GetComponent<Emitter>();
        _remover = Context.ComponentIOs[0].GetComponent<Remover>();

        if (_emitter)
            _choices = _emitter.Choices;

        // If the component carries both, the Remover's choices replace the Emitter's.
        if (_remover)
            _choices = _remover.Choices;

        NGUITools.SetActive(gameObject, true);

        _baseLoc.SetKey(_emitter ? BaseToEmitKey : BaseToRemoveKey);
        _partLoc.SetKey(_emitter ? PartToEmitKey : PartToRemoveKey);

        // _choices must be set by now, so Show expects the first component to carry an Emitter or
        // a Remover.
        _baseView.ConfigView(_choices.Bases.ToArray());
        _partView.ConfigView(_choices.Parts.ToArray());
    }

    public void Hide()
    {
        HideSecundaryViews();
        NGUITools.SetActive(gameObject, false);
    }

    public void HideSecundaryViews()
    {
        // A list stays open while the mouse is over its background, so moving from the button into
        // the list does not close it.
        if ((_baseView) && !CMMainViewNG.IsMouseOverWidget(_baseViewBackground))
            _baseView.Hide();

        if ((_partView) && !CMMainViewNG.IsMouseOverWidget(_partViewBackground))
            _partView.Hide();
    }

    public void BaseToEmitHovered(bool isOver)
    {
        if (!isOver)
            return;

        Context.HideSecundaryViews();

        // The anchors sit right of the button by its full width, half its height above and below:
        // a 100 by 40 button at (0, 0) gives (100, 20) and (100, -20), passed with the bounds of
        // this whole view.
        Vector3 topOrigin = _baseButton.transform.position;
        Vector3 botOrigin = topOrigin;
        Vector3 widgetSize = NGUIMath.CalculateAbsoluteWidgetBounds(_baseButton.transform, true).size;

        topOrigin = new Vector3(topOrigin.x + (widgetSize.x * 1.0f), topOrigin.y + (widgetSize.y * 0.5f), topOrigin.z);
        botOrigin = new Vector3(botOrigin.x + (widgetSize.x * 1.0f), botOrigin.y - (widgetSize.y * 0.5f), botOrigin.z);

        _baseView.Show(topOrigin, botOrigin, NGUIMath.CalculateAbsoluteWidgetBounds(transform));
    }

    public void PartToEmitHovered(bool isOver)
    {
        if (!isOver)
            return;

        Context.HideSecundaryViews();

        // Same placement as the base list, measured from the part button.
        Vector3 topOrigin = _partButton.transform.position;
        Vector3 botOrigin = topOrigin;
        Vector3 widgetSize = NGUIMath.CalculateAbsoluteWidgetBounds(_partButton.transform, true).size;

        topOrigin = new Vector3(topOrigin.x + (widgetSize.x * 1.0f), topOrigin.y + (widgetSize.y * 0.5f), topOrigin.z);
        botOrigin = new Vector3(botOrigin.x + (widgetSize.x * 1.0f), botOrigin.y - (widgetSize.y * 0.5f), botOrigin.z);


        _partView.Show(topOrigin, botOrigin, NGUIMath.CalculateAbsoluteWidgetBounds(transform));
    }

    public ContextMenuNG Context { get; set; }
}
