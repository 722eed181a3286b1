/*
 * Runs the main panel of the context menu: it enables the rotate, fine-rotate, configuration and
 * group buttons to suit the selection and turns clicks into commands on the edit context's command
 * holder. Rotate, fine-rotate, delete and group act on a click, while vertical, horizontal and
 * duplicate act on release. A press handler records the button and mouse position, Update forces
 * that button up if the mouse drifts too far, and the release handler issues the command and
 * closes the whole context menu. Context must be assigned before Show or any handler runs.
 */
using System;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class CMMainViewNG : MonoBehaviour
{
    private MMItemPlusLessButtonNG _yawButton;
    private MMItemPlusLessButtonNG _rollButton;
    private MMItemPlusLessButtonNG _pitchButton;
    private MMItemPlusLessButtonNG _fineRotateButton;
    private MMItemButtonNG _resetFineButton;
    private MMItemButtonNG _configurationButton;
    private MMItemButtonNG _groupButton;

    private CMConfigurationViewNG _configurationView;

    private UIButton _currentPressedButton;
    private bool _itemWasPressed;
    private UnityEngine.Vector3 _initialMousePosition;
    /// <summary>
    /// Compared with a squared distance, so 10 allows about 3.2 pixels of movement.
    /// </summary>
    private float _mouseDragThreshold = 10.0f;
    private UISprite _confSprite;

    private void Awake()
    {
        // The configuration view is a sibling of this panel, not a child.
        _configurationView = transform.parent.Find("ConfigurationView").GetComponent<CMConfigurationViewNG>();
        _confSprite = _configurationView.GetComponent<UISprite>();

        _yawButton = transform.Find("YawButton").gameObject.GetComponent<MMItemPlusLessButtonNG>();
        _rollButton = transform.Find("RollButton").gameObject.GetComponent<MMItemPlusLessButtonNG>();
        _pitchButton = transform.Find("PitchButton").gameObject.GetComponent<MMItemPlusLessButtonNG>();
        _fineRotateButton = transform.Find("FineRotateButton").gameObject.GetComponent<MMItemPlusLessButtonNG>();
        _resetFineButton = transform.Find("ResetFineButton").gameObject.GetComponent<MMItemButtonNG>();
        _configurationButton = transform.Find("ConfigurationButton").gameObject.GetComponent<MMItemButtonNG>();
        _groupButton = transform.Find("GroupButton").gameObject.GetComponent<MMItemButtonNG>();
    }

    private void Update()
    {
        // since it is possible that our container is resized to a point when the release is outside our browser extents
        // and we don't really like that (releases outside the extents are not detected by the components)
        // let's invalidate the press if it moves too much from the start.
        if (_itemWasPressed && UnityEngine.Vector3.SqrMagnitude(Input.mousePosition - _initialMousePosition) > _mouseDragThreshold)
            _currentPressedButton.DoMouseUp();
    }
    
    public static bool IsMouseOverWidget(UIWidget widget)
    {
        // Without a current UI camera the mouse cannot be mapped, so it counts as not over.
        if (UICamera.currentCamera == null)
            return false;

        Bounds bounds = new();
        // Min starts at the largest floats and max at the smallest, so the first Encapsulate
        // collapses the box onto the first corner and the rest grow it to enclose all corners.
        bounds.SetMinMax(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),new Vector3(float.MinValue, float.MinValue, float.MinValue));

        Vector3[] corners = widget.worldCorners;

        for (int i = 0; i < corners.Length; i++)
            bounds.Encapsulate(corners[i]);
        
        Vector3 worldPos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
        return bounds.Contains(worldPos);
    }

    public void Show()
    {
        gameObject.SetActive(true);

        _yawButton.IsEnabled = Context.EditContext.CanSelectionRotate(Rotation.ClockWiseY);
        _rollButton.IsEnabled = Context.EditContext.CanSelectionRotate(Rotation.ClockWiseZ);
        _pitchButton.IsEnabled = Context.EditContext.CanSelectionRotate(Rotation.ClockWiseX);

        _fineRotateButton.IsEnabled = Context.EditContext.CanSelectionFineRotate();
        // Resetting fine rotation is offered exactly when fine rotation is.
        _resetFineButton.IsEnabled = _fineRotateButton.IsEnabled;


        if (Context.EditContext.CanSelectionChangeOperatingModes())
        {
            // The mode list is rebuilt only for selections whose modes can change; otherwise the
            // button is disabled and the view keeps whatever items it had.
            _configurationView.ConfigView(this);
            _configurationButton.IsEnabled = true;
        }
        else
        {
            _configurationButton.IsEnabled = false;
        }
         
         UILabel label = _groupButton.transform.Find("NameLabel").GetComponent<UILabel>();
         // The label matches GroupClicked: a selection that already forms one group offers
         // ungroup.
         label.text = Localization.Get(Context.EditContext.IsSelectionSameGroup() ? "$CM_MainView_UNGROUP" : "$CM_MainView_GROUP");
         _groupButton.IsEnabled = Context.EditContext.CanSelectionGroup();
    }

    public void Hide()
    {
        HideSecundaryViews();
        gameObject.SetActive(false);
    }

    public void HideContextMenu()
    {
        Context.Hide();
    }
    
    public void HideSecundaryViews()
    {
        // NGUI default behaviour (Not NGUI nor Unity neither assessing OnHover of another transform below CM)
        if ((_configurationView) && !IsMouseOverWidget(_confSprite))
            _configurationView.Hide();
    }

    /// <summary>
    /// Pos buttons rotate counter-clockwise and Neg buttons clockwise about the same axis.
    /// </summary>
    public void RotateYawPosClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.CounterClockWiseY));
    }

    public void RotateYawNegClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.ClockWiseY));
    }

    public void RotateRollPosClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.CounterClockWiseZ));
    }

    public void RotateRollNegClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.ClockWiseZ));
    }

    public void RotatePitchPosClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.CounterClockWiseX));
    }

    public void RotatePitchNegClick()
    {
        AddCommand(new RotateCommand(Context.EditContext, Rotation.ClockWiseX));
    }

    public void FineRotatePosClick()
    {
        // The fine step is 1.5 per click; FineRotateNegClick passes -1.5.
        AddCommand(new FineRotateCommand(Context.EditContext, 1.5f));
    }

    public void FineRotateNegClick()
    {
        AddCommand(new FineRotateCommand(Context.EditContext, -1.5f));
    }

    public void ResetFineClicked()
    {
        AddCommand(new ResetFineRotationCommand(Context.EditContext));
        
    }

    /// <summary>
    /// Funnels every command of this panel into the edit context's command holder.
    /// </summary>
    void AddCommand(Command cmd)
    {
        Context.EditContext.CommandHolder.AddCommand(cmd);
    }

    public void VerticalPressed()
    {
        // NGUI calls this on both press and release, and isPressed tells them apart; the press
        // only records state and the release does the work.
        if (UIButton.current.isPressed)
        {
            _initialMousePosition = Input.mousePosition;
            _itemWasPressed = true;
            _currentPressedButton = UIButton.current;
        }
        else
        {
            VerticalReleased();
        }
    }
    
    public void VerticalReleased()
    {
        // Ignores a release with no recorded press, such as one arriving after the flag was
        // cleared.
        if (!_itemWasPressed)
            return;
        
        AddCommand(new VerticalTranslateContextMenuCommand(Context.EditContext, false));
        // Cleared so that another release cannot repeat the command.
        _itemWasPressed = false;
        // Hiding goes through ContextMenuNG, which closes every view, not only this panel.
        HideContextMenu();
    }

    /// <summary>
    /// Same press and release pattern as VerticalPressed.
    /// </summary>
    public void HorizontalPressed()
    {
        if (UIButton.current.isPressed)
        {
            _initialMousePosition = Input.mousePosition;
            _itemWasPressed = true;
            _currentPressedButton = UIButton.current;
        }
        else
        {
            HorizontalReleased();
        }
    }
    
    public void HorizontalReleased()
    {
        if (!_itemWasPressed)
            return;
        
        AddCommand(new HorizontalTranslateSelectionCenterCommand(Context.EditContext, false));
        _itemWasPressed = false;
        HideContextMenu();
    }

    /// <summary>
    /// Same press and release pattern as VerticalPressed.
    /// </summary>
    public void DuplicatePressed()
    {
        if (UIButton.current.isPressed)
        {
            _initialMousePosition = Input.mousePosition;
            _itemWasPressed = true;
            _currentPressedButton = UIButton.current;
        }
        else
        {
            DuplicateReleased();
        }
    }
    
    public void DuplicateReleased()
    {
        if (!_itemWasPressed)
            return;
        
        AddCommand(new DuplicateCommand(Context.EditContext, false));
        _itemWasPressed = false;
        HideContextMenu();
    }

    public void DeleteClicked()
    {
        // Delete acts on click rather than on release, then closes the whole menu.
        AddCommand(new DestroySelectionCommand(Context.EditContext));
        HideContextMenu();
    }

    public void GroupClicked()
    {
        Command command;
        // Picks the opposite of the current state: a selection not forming one group gets grouped,
        // and one forming a single group gets ungrouped.
        if (!Context.EditContext.IsSelectionSameGroup())
            command = new GroupCommand(Context.EditContext);
        else
            command = new UngroupCommand(Context.EditContext);

        AddCommand(command);
        HideContextMenu();
    }

    public void ConfigurationsHovered()
    {
        // Reacts only to the mouse entering the button, not leaving it.
        if (!UIButton.current.isHover)
            return;

        // Other submenus are hidden first unless the mouse is over them, so at most the hovered
        // one stays open.
        Context.HideSecundaryViews();

        Vector3 topOrigin = _configurationButton.transform.position;
        Vector3 botOrigin = topOrigin;
        Vector3 widgetSize = NGUIMath.CalculateAbsoluteWidgetBounds(_configurationButton.transform, true).size;

        // The anchors sit right of the button at half its height above and below, as in
        // CMItemChoiceView.
        topOrigin = new Vector3(topOrigin.x + (widgetSize.x * 1.0f), topOrigin.y + (widgetSize.y * 0.5f), topOrigin.z);
        botOrigin = new Vector3(botOrigin.x + (widgetSize.x * 1.0f), botOrigin.y - (widgetSize.y * 0.5f), botOrigin.z);

        _configurationView.Show(topOrigin, botOrigin, NGUIMath.CalculateAbsoluteWidgetBounds(transform));
    }


    public ContextMenuNG Context { get; set; }
}
