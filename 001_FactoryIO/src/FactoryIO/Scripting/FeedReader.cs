/*
 * Downloads an XML application feed for the current language and raises events with the update
 * info, resource links, manual links and learn resources it parses out. GetFeed starts one
 * asynchronous run at a time. That run tries the web feed first and reads its ApplicationFeed
 * version. It also fetches the local feed when no web feed arrived, when that version differs from
 * the running version, or in preview mode. Update info and resource links come from whichever feed
 * was chosen. Manual and learn links come from the web feed only when its version matches.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// Expects App, LocalizationManager and NotificationManager components on the same GameObject,
    /// fetched in Awake and first used in Start.
    /// </summary>
    public class FeedReader : MonoBehaviour
    {
        /// <summary>
        /// Format string whose {0} is replaced by the language key, so the default with "en" gives
        /// "fio_en.xml".
        /// </summary>
        public string _filenameFormat;
        public string _webUri;
        public string _localUri;
        /// <summary>
        /// When set, replaces the web base URI in Start.
        /// </summary>
        public string _alternativeFeed;
        private App _app;
        private LocalizationManager _localizationManager;
        private NotificationManager _notificationManager;

        public delegate void MessagesLoadedHandler(string[] messages);
        public delegate void UpdateInfoLoadedHandler(UpdateInfo updateInfo);
        public delegate void ResourceLinksLoadedHandler(ResourceLink[] resourceLinks);
        public delegate void ManualLinksLoadedHandler(ManualLink[] manualLinks);
        public delegate void LearnResourcesLoadedHandler(LearnResourceInfo[] resources);
        public delegate void FailedToRetrieveFeedHandler();

        public event MessagesLoadedHandler MessagesLoaded;
        private void OnMessagesLoaded(string[] messages)
        {
            // Events are raised only when there is a subscriber and at least one item; a null
            // update is likewise dropped.
            if (MessagesLoaded != null && messages.Length > 0)
                MessagesLoaded(messages);
        }

        public event UpdateInfoLoadedHandler UpdateInfoLoaded;
        private void OnUpdateInfoLoaded(UpdateInfo updateInfo)
        {
            if (UpdateInfoLoaded != null && updateInfo != null)
                UpdateInfoLoaded(updateInfo);
        }

        public event ResourceLinksLoadedHandler ResourceLinksLoaded;
        private void OnResourceLinksLoaded(ResourceLink[] resourceLinks)
        {
            if (ResourceLinksLoaded != null && resourceLinks.Length > 0)
                ResourceLinksLoaded(resourceLinks);
        }

        public event ManualLinksLoadedHandler ManualLinksLoaded;
        private void OnManualLinksLoaded(ManualLink[] manualLinks)
        {
            if (ManualLinksLoaded != null && manualLinks.Length > 0)
                ManualLinksLoaded(manualLinks);
        }

        public event LearnResourcesLoadedHandler LearnResourcesLoaded;
        private void OnLearnResourcesLoaded(LearnResourceInfo[] resources)
        {
            if (LearnResourcesLoaded != null && resources.Length > 0)
                LearnResourcesLoaded(resources);
        }

        public event FailedToRetrieveFeedHandler FailedToRetrieveFeed;
        private void OnFailedToRetrieveFeed()
        {
            if (FailedToRetrieveFeed != null)
                FailedToRetrieveFeed();
        }

        public void Awake()
        {
            _app = GetComponent<App>();
            _localizationManager = GetComponent<LocalizationManager>();
            _notificationManager = GetComponent<NotificationManager>();
        }

        /// <summary>
        /// Fills in defaults for any empty field; this depends on Awake having set _app.
        /// </summary>
        public void Start()
        {
            if (string.IsNullOrEmpty(_filenameFormat))
                _filenameFormat = "fio_{0}.xml";
            if (string.IsNullOrEmpty(_webUri))
                _webUri = "https://feeds.example/v2/";
            if (string.IsNullOrEmpty(_localUri))
                _localUri = "file:///" + _app.ExecutablePath.TrimStart('/') + "appfeeds/";
            if (!string.IsNullOrEmpty(_alternativeFeed))
                _webUri = _alternativeFeed;
            if (string.IsNullOrEmpty(Language))
                Language = "en";

            CurrentVersion = new Version(_app.Version);
            // One WebClient serves both downloads; its Proxy is switched before each one, which
            // works because a run awaits them in turn.
            _client = new WebClient();
            _webProxy = NetworkUtils2.GetWebProxyForUrl(_webUri);
            _localProxy = NetworkUtils2.GetWebProxyForUrl(_localUri);
            _webProxy.Credentials = CredentialCache.DefaultCredentials;
            _localProxy.Credentials = CredentialCache.DefaultCredentials;
        }

        /// <summary>
        /// Returns at once while a run is in progress, so overlapping calls are ignored rather than
        /// queued.
        /// </summary>
        public void GetFeed()
        {
            if (_working)
                return;
            _working = true;
            // Reads the online flags at each call, so changing them takes effect on the next
            // refresh.
            _internetAccessAllowed = _app.Online && !_app.LocalFeed;
            Language = _localizationManager.Keys[_localizationManager.CurrentLanguageIndex];
            // Fire-and-forget: results and failures arrive only through the events.
            GetFeedCO().Forget();
        }

        private async UniTask GetFeedCO()
        {
            string feedFilename = string.Format(_filenameFormat, Language);
            string webFeed = null;
            if (_internetAccessAllowed)
            {
                try
                {
                    _client.Proxy = _webProxy;
                    // DownloadString blocks, so it runs on the thread pool to keep the main thread
                    // free.
                    webFeed = await UniTask.RunOnThreadPool(() =>
                    {
                        return _client.DownloadString(_webUri + feedFilename);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not retrieve online feed: " + e.Message);
                }
            }
            bool gotOnlineFeed = webFeed != null;
            bool useOnlineVersion = false;
            if (gotOnlineFeed)
            {
                try
                {
                    // Any version other than the running one, older or newer, sends the code to
                    // also fetch the local feed. A missing or malformed Version attribute throws
                    // here, and the web feed is then discarded as if never received.
                    useOnlineVersion = CurrentVersion != GetFeedVersion(webFeed);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not read online feed version: " + e.Message);
                    webFeed = null;
                    gotOnlineFeed = false;
                }
            }
            // Computed before the preview override below, so preview mode still takes manuals and
            // learn resources from a matching web feed.
            bool useOnlineResources = gotOnlineFeed && !useOnlineVersion;
            if (_app.Preview)
                useOnlineVersion = true;

            string localFeed = null;
            if (!gotOnlineFeed || useOnlineVersion)
            {
                try
                {
                    _client.Proxy = _localProxy;
                    localFeed = await UniTask.RunOnThreadPool(() =>
                    {
                        return _client.DownloadString(_localUri + feedFilename);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not retrieve offline feed: " + e.Message);
                }
            }
            // Example: web feed version 2.1 with the app at 2.0 gives feed = web and resources =
            // local. A web feed at 2.0 gives both from the web, and the local file is not read.
            var feed = gotOnlineFeed ? webFeed : localFeed;
            var resources = useOnlineResources ? webFeed : localFeed;
            // Reached when neither download produced text. Only here and on a parse error is the
            // failure event raised.
            if (feed == null)
            {
                _working = false;
                OnFailedToRetrieveFeed();
                return;
            }
            try
            {
                XDocument xdoc = XDocument.Parse(feed);
                XDocument xdoc2 = xdoc;
                // If the local download failed, resources is null and the main document is reused.
                // Relative URIs then still resolve against the executable path, because
                // useOnlineResources is false.
                if (resources != null && resources != feed)
                    xdoc2 = XDocument.Parse(resources);

                // All four results are built before any event fires, so one bad element cancels
                // every event of this run.
                UpdateInfo updateInfo = GetUpdateInfo(xdoc);
                ResourceLink[] resourceLinks = GetResourceLinks(xdoc);
                ManualLink[] manualLinks = GetManualLinks(xdoc2, useOnlineResources);
                LearnResourceInfo[] learnResources = GetLearnResources(xdoc2, useOnlineResources);
                OnUpdateInfoLoaded(updateInfo);
                OnResourceLinksLoaded(resourceLinks);
                OnManualLinksLoaded(manualLinks);
                OnLearnResourcesLoaded(learnResources);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Could not parse the feed: " + ex.Message);
                _working = false;
                OnFailedToRetrieveFeed();
                // After resetting state and notifying listeners, the exception is rethrown into
                // the forgotten task.
                throw;
            }
            _working = false;
        }

        private Version GetFeedVersion(string feed)
        {
            using (StringReader sr = new StringReader(feed))
            using (XmlReader xr = XmlReader.Create(sr))
            {
                // Streams only as far as the first ApplicationFeed element instead of building a
                // whole document.
                xr.ReadToDescendant("ApplicationFeed");
                return new Version(xr.GetAttribute("Version"));
            }
        }

        private UpdateInfo GetUpdateInfo(XDocument xdoc)
        {
            // Keeps updates newer than the running version, or equal to it in preview mode, and
            // returns the highest one. The result is null when none qualify, and then no update
            // event is raised.
            var updates = from update in xdoc.Descendants("Update")
                          let version = new Version(update.Element("Version").Value)
                          where UseOnlineVersion(version)
                          orderby version descending
                          select new UpdateInfo
                          {
                              Version = version,
                              Description = update.Element("Description").Value,
                              InstallerUri = new Uri(update.Element("InstallerUri").Value),
                              ReleaseNotesUri = new Uri(update.Element("ReleaseNotesUri").Value),
                          };
            return updates.FirstOrDefault();
        }

        private ResourceLink[] GetResourceLinks(XDocument xdoc)
        {
            // Enum.Parse is case-sensitive here, so an unknown Type value throws and fails the
            // whole parse.
            return (from res in xdoc.Descendants("ResourceLink")
                    let type = (ResourceType)Enum.Parse(typeof(ResourceType), res.Element("Type").Value)
                    select new ResourceLink
                    {
                        Type = type,
                        ResourceUri = new Uri(res.Element("ResourceUri").Value),
                    }).ToArray();
        }

        private ManualLink[] GetManualLinks(XDocument xdoc, bool online)
        {
            return (from res in xdoc.Descendants("ManualLink")
                    select new ManualLink
                    {
                        Type = res.Element("Type").Value,
                        Uri = CreateResourceUri(res.Element("Uri").Value, online)
                    }).ToArray();
        }

        private LearnResourceInfo[] GetLearnResources(XDocument xdoc, bool online)
        {
            // Keeps only entries whose local-time window strictly contains now. An entry starting
            // or ending exactly now is dropped.
            LearnResourceInfo[] resources = (from res in xdoc.Descendants("LearnResource")
                                             let start = DateTime.Parse(res.Attribute("StartDate").Value)
                                             let end = DateTime.Parse(res.Attribute("EndDate").Value)
                                             where start < DateTime.Now && end > DateTime.Now
                                             select new LearnResourceInfo
                                             {
                                                 Type = (LearnResourceType)Enum.Parse(typeof(LearnResourceType), res.Element("Type").Value),
                                                 Title = res.Element("Title").Value,
                                                 Content = res.Element("Content").Value,
                                                 Popup = res.Element("Popup").Value,
                                                 Uri = CreateResourceUri(res.Element("Uri").Value, online),
                                                 ImageUri = CreateResourceUri(res.Element("ImageUri").Value, online),
                                                 Guid = res.Element("GUID") != null ? new Guid(res.Element("GUID").Value) : Guid.Empty
                                             }).ToArray();
            // Cached images are substituted only when online access is allowed.
            if (_internetAccessAllowed)
                ReplaceImageUriWithCached(resources);

            return resources;
        }

        /// <summary>
        /// Offline, a value not starting with "http" is resolved under the executable path. For
        /// example, "docs/a.pdf" becomes ExecutablePath/docs/a.pdf, while a web feed's values are
        /// used as given.
        /// </summary>
        private Uri CreateResourceUri(string value, bool online)
        {
            if (!online && !value.StartsWith("http"))
                return new Uri(Path.Combine(_app.ExecutablePath, value));
            return new Uri(value);
        }

        /// <summary>
        /// Changes each entry in place, so the array returned by GetLearnResources carries the new
        /// ImageUri.
        /// </summary>
        private void ReplaceImageUriWithCached(LearnResourceInfo[] resources)
        {
            foreach (var res in resources)
            {
                // Only entries the notification manager already holds are considered, and only if
                // a file with the image's file name exists in the cache folder.
                if (_notificationManager.Contains(res.Guid))
                {
                    string filename = Path.GetFileName(res.ImageUri.AbsolutePath);
                    if (File.Exists(Path.Combine(_app.CachePath, filename)))
                        res.ImageUri = new Uri(Path.Combine(_app.CachePath, filename));
                }
            }
        }

        /// <summary>
        /// Defaults to "en" in Start and is overwritten from the current localization key on every
        /// GetFeed call.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Parsed from App.Version in Start; compared against the feed version and each update's
        /// version.
        /// </summary>
        public Version CurrentVersion { get; set; }

        /// <summary>
        /// With the app at 2.0, a normal build accepts 2.1 but not 2.0, while preview also accepts
        /// 2.0.
        /// </summary>
        private bool UseOnlineVersion(Version version)
        {
            if (_app.Preview)
                return version >= CurrentVersion;
            return version > CurrentVersion;
        }

        private WebClient _client;
        private IWebProxy _webProxy;
        private IWebProxy _localProxy;

        /// <summary>
        /// Set by GetFeed and cleared on every exit path of GetFeedCO, so a new run can start after
        /// success, no feed or a parse error.
        /// </summary>
        private bool _working = false;
        /// <summary>
        /// Also decides whether cached images are substituted in learn resources.
        /// </summary>
        private bool _internetAccessAllowed = true;
    }
}
