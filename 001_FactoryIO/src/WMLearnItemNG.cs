/*
 * A single learning-resource card: it fills its title, text and popup from a resource entry,
 * downloads the card image, and tracks whether the user has opened the resource yet. Child widgets
 * and the shared notification manager are looked up in Awake. Initialize also runs Awake if
 * needed, so a freshly created card can be filled at once. Attention depends on whether the
 * resource's GUID is already in the notification manager, and once cleared it stays cleared.
 */
using System;
using System.Collections;
using System.IO;
using FactoryIO.Scripting;
using UnityEngine;
using UnityEngine.Networking;

public class WMLearnItemNG : MonoBehaviour
{
    public Texture notFoundTexture;
    public AnimateNG popupAnimate;

    private NotificationManager _notificationManager;
    private App _app;
    private UITexture _texture;
    private UILabel _titleLabel;
    private UILabel _contentLabel;
    private UIWidget _popupWidget;
    private UILabel _popupLabel;
    private GameObject _loadingAnimGO;
    private bool _awoke;
    private bool _gotAttention;

    private void Awake()
    {
        // Sets _awoke inside the condition itself, so the body runs only on the first call,
        // whether that call comes from Unity or from Initialize.
        if (_awoke || !(_awoke = true))
        {
            return;
        }

        _texture = transform.Find("Texture").GetComponent<UITexture>();
        _titleLabel = transform.Find("TitleLabel").GetComponent<UILabel>();
        _contentLabel = transform.Find("ContentLabel").GetComponent<UILabel>();
        _popupWidget = transform.Find("PopupWidget").GetComponent<UIWidget>();
        _popupLabel = _popupWidget.transform.Find("Label").GetComponent<UILabel>();
        _loadingAnimGO = transform.Find("LoadingAnim").gameObject;

        GameObject scriptingGO = GameObject.FindWithTag("Scripting");
        _notificationManager = scriptingGO.GetComponent<NotificationManager>();
        _app = scriptingGO.GetComponent<App>();
    }

    public IEnumerator LoadImage(Uri uri)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(uri);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            Texture2D t2d = (request.downloadHandler as DownloadHandlerTexture)?.texture;
            // The downloaded texture is copied pixel by pixel into a new texture without mipmaps,
            // and that copy is what is shown and cached.
            Texture2D copy = new Texture2D(t2d.width, t2d.height, t2d.format, false, false);
            copy.SetPixels(t2d.GetPixels());
            copy.Apply();
            _texture.mainTexture = copy;

            // Remote images are saved as PNG in the app cache under the URI's file name; write
            // errors are swallowed, so the card still shows the image.
            if (!uri.IsFile)
            {
                byte[] data = copy.EncodeToPNG();
                string filename = Path.GetFileName(uri.AbsolutePath);
                try
                {
                    File.WriteAllBytes(Path.Combine(_app.CachePath, filename), data);
                }
                catch { }
            }
        }
        else
        {
            _texture.mainTexture = notFoundTexture;
        }
        // Runs on success and failure alike, so the loading animation is removed once the request
        // ends.
        _loadingAnimGO.SetActive(false);
    }

    public void Initialize(LearnResourceInfo resourceInfo)
    {
        if (!_awoke)
        {
            Awake();
        }

        _titleLabel.text = resourceInfo.Title;
        _contentLabel.text = resourceInfo.Content;
        _popupLabel.text = resourceInfo.Popup;
        Uri = resourceInfo.Uri.ToString();
        Guid = resourceInfo.Guid;

        UpdateNeedsAttention();
    }

    public void UpdateNeedsAttention()
    {
        NeedsAttention = !_notificationManager.Contains(Guid);
    }

    public void PopupIconHoveredOver()
    {
        // The popup opens only when the resource has popup text.
        if (!string.IsNullOrEmpty(_popupLabel.text))
        {
            _popupWidget.gameObject.SetActive(true);
        }
    }

    public void PopupWidgetHoveredOut()
    {
        _popupWidget.gameObject.SetActive(false);
    }

    public bool NeedsAttention
    {
        get => popupAnimate.IsEnabled;
        set
        {
            // Once set to false the value latches: later writes, even true, are ignored, so a seen
            // card never regains its badge.
            if (_gotAttention)
            {
                return;
            }
            _gotAttention |= !value;
            popupAnimate.IsEnabled = value;
        }
    }
    public Guid Guid
    {
        get;
        private set;
    }
    public string Uri
    {
        get;
        protected set;
    }
}
