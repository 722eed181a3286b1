/*
 * Simulates an RFID tag holding a 128-slot int memory and a serial number taken from a static
 * counter at Start. The memory is zeroed whenever the scene switches to edit or is reset.
 * IndicateActivity re-enables the component so that Update grows an indicator mesh over a short
 * pulse and then turns itself off again.
 */
using UnityEngine;

public class Transponder : MonoBehaviour
{
  public const int MemoryLength = 128;
  readonly int[] _memory = new int[MemoryLength];
  /// <summary>
  /// Shared by all tags. Each Start takes the current value and increments it, so tags get distinct
  /// increasing serials.
  /// </summary>
  public static int SerialNumberGenerator = 6174;
  int _index;
  
  ContextMediator _mediator;
  FactoryIO.Scripting.Scene _scene;

  public MeshRenderer activityIndicator;

  const float ActivitySignalDuration = 0.1f;
  const float ActivityIndicatorScaleMin = 0.01f;
  const float ActivityIndicatorScaleMax = 0.15f;
  float _lastActivityTime; 

  // ---------------------------------------------------------------

  void Start()
  {
    var sceneObject = GameObject.FindWithTag("Scripting");
    _mediator = sceneObject.GetComponent<ContextMediator>();
    _mediator.SwitchedToEdit += OnSwitchToEdit;

    _scene = sceneObject.GetComponent<FactoryIO.Scripting.Scene>();
    _scene.OnSceneReset += OnSceneResetted;

    SerialNumber = SerialNumberGenerator++;

    if (activityIndicator != null)
      activityIndicator.enabled = false;
  }

  void OnDestroy()
  {
    if (_mediator)
      _mediator.SwitchedToEdit -= OnSwitchToEdit;

    if (_scene)
      _scene.OnSceneReset -= OnSceneResetted;
  }

  void OnSwitchToEdit(ContextMediator mediator)
  {
    Clear();
  }

  void OnSceneResetted(FactoryIO.Scripting.Scene sender)
  {
    Clear();
  }


  // ---------------------------------------------------------------
  
  public void Write(int index, int data)
  {
    // Indices outside 0..MemoryLength-1 throw IndexOutOfRangeException, so callers such as the
    // reader validate the index first.
    _memory[index] = data;
  }

  public int Read(int index)
  {
    return _memory[index];
  }

  public void Clear()
  {
    for(int i = 0; i < MemoryLength; i++)
      _memory[i] = 0;
  }

  // ---------------------------------------------------------------
  
  void Update()
  {
    if (activityIndicator == null)
    {
      enabled = false;
      return;
    }

    // The ratio goes from 0 to 1 over 0.1 s times timeScale. At timeScale 1, 0.05 s after activity
    // gives a ratio of 0.5 and a scale of 0.08.
    float indicatorTimeRatio = (Time.time - _lastActivityTime) / (ActivitySignalDuration * Time.timeScale);
    if (indicatorTimeRatio > 1.0f)
      enabled = false;

    activityIndicator.enabled = indicatorTimeRatio < 1;

    float scale = Mathf.Lerp(ActivityIndicatorScaleMin, ActivityIndicatorScaleMax, indicatorTimeRatio);
    activityIndicator.transform.localScale = Vector3.one * scale;
  }

  public void IndicateActivity()
  {
    if (activityIndicator == null)
      return;

    // Re-enabling the component restarts Update, which disables itself again once the pulse ends.
    enabled = true;
    _lastActivityTime = Time.time;
    
  }

  // ---------------------------------------------------------------

  public int Index
  {
    get { return _index; }
    // Clamps to 0..MemoryLength inclusive.
    set { _index = Mathf.Clamp(value, 0, MemoryLength); }
  }

  public int SerialNumber { get; private set; }
}
