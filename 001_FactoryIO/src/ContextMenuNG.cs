/*
 * Owns the object context menu: it wires its sub-views to itself, shows those that fit the
 * selection at the mouse position, and hides them all on an outside click. EditContext and UI come
 * from the object tagged Scripting, and ComponentIOs holds the selection's components captured by
 * Show; the views read all three through their Context property. Hide and HideSecundaryViews fan
 * out to every view, and the views call HideSecundaryViews back when one of their buttons is
 * hovered.
 */
using FactoryIO.Scripting;
using UnityEngine;
using Input = UnityEngine.Input;

public class ContextMenuNG : MonoBehaviour
{
    private UI _ui;

    private CMMainViewNG _mainView;
    private CMItemChoiceView _itemChoiceView;
    private CMColorView _colorView;
    private CMEmitterViewNG _emitterView;
    private CMEncoderViewNG _encoderView;
    
    private Camera _ui2DCamera;

    private void Awake()
    {
        GameObject scripting = GameObject.FindWithTag("Scripting");
        EditContext = scripting.GetComponent<EditContext>();
        _ui = scripting.GetComponent<UI>();

        _mainView = transform.Find("MainView").gameObject.GetComponent<CMMainViewNG>();
        _itemChoiceView = _mainView.transform.Find("ItemChoiceView").gameObject.GetComponent<CMItemChoiceView>();
        _colorView = _mainView.transform.Find("ColorView").gameObject.GetComponent<CMColorView>();
        _emitterView = _mainView.transform.Find("EmitterView").gameObject.GetComponent<CMEmitterViewNG>();
        _encoderView = _mainView.transform.Find("EncoderView").gameObject.GetComponent<CMEncoderViewNG>();

        // Each view reads EditContext, UI and ComponentIOs through Context, so these assignments
        // must come before any view is shown.
        _mainView.Context = this;
        _itemChoiceView.Context = this;
        _colorView.Context = this;
        _emitterView.Context = this;
        _encoderView.Context = this;
        
        // Camera that renders this menu's layer, used in Show to map the mouse into world space.
        _ui2DCamera = NGUITools.FindCameraForLayer(gameObject.layer);
    }

    private void Update()
    {
        if(cInput.GetMouseButtonUp(0) || cInput.GetMouseButtonDown(0))
        {
            // Clicks with no hovered UI object, or on the menu's own children, leave it open.
            if(UICamera.hoveredObject && !UICamera.hoveredObject.transform.IsChildOf(transform))
                Hide();
        }
    }

    public void Show()
    {
        _ui.CloseMainContextMenu();

        // Captured before any view's Show, since the views read the first entry of this array.
        ComponentIOs = EditContext.GetSelectionListComponentsIOs();
        _mainView.Show();

        if (EditContext.IsSelectionAnEmitterOrRemover())
            _itemChoiceView.Show();
        
        if (EditContext.DoesSelectionAllowColorChoice())
            _colorView.Show(EditContext.GetSelectedComponentsWithColorChoice());

        if (EditContext.IsSelectionAnEmitter())
            _emitterView.Show();

        if (EditContext.DoesSelectionAllowEncoder())
            _encoderView.Show();

        Vector3 pos = _ui2DCamera.ScreenToViewportPoint(Input.mousePosition);
        pos = _ui2DCamera.ViewportToWorldPoint(pos);
        // The main view's own bounds decide whether it must flip left or up to stay on screen; the
        // result is then snapped to whole pixels.
        pos = ContextMenuHelper.CalculateThePointToShow(pos, NGUIMath.CalculateAbsoluteWidgetBounds(_mainView.transform, false));
        _mainView.transform.position = pos;
        _mainView.transform.localPosition = NGUIMath.MakeVector3PixelPerfect(_mainView.transform.localPosition);
    }

    public void Hide()
    {
        // Unity's object test skips views already destroyed.
        if (_mainView)
            _mainView.Hide();

        if (_itemChoiceView)
            _itemChoiceView.Hide();

        if (_colorView)
            _colorView.Hide();

        if (_emitterView)
            _emitterView.Hide();

        if (_encoderView)
            _encoderView.Hide();
    }

    public void HideSecundaryViews()
    {
        // NGUI default behaviour (Not NGUI nor Unity neither assessing OnHover of another transform below CM)
        if (_mainView)
            _mainView.HideSecundaryViews();

        if (_itemChoiceView)
            _itemChoiceView.HideSecundaryViews();

        if (_colorView)
            _colorView.HideSecondaryViews();

        if (_emitterView)
            _emitterView.HideSecundaryViews();

        if (_encoderView)
            _encoderView.HideSecundaryViews();
    }

    public UI UI => _ui;
    
    public ComponentIO[] ComponentIOs { get; private set; }
    public EditContext EditContext { get; private set; }
}
