/*
 * Downloads an update installer to a temporary folder and launches it. DownloadUpdate starts an
 * asynchronous WebClient download whose progress and completion callbacks only record state and
 * set flags. Update then raises the public events from those flags on the next frame.
 * InstallUpdate runs the downloaded file and then force-quits the app, so it needs a finished
 * download first.
 */
using System;
using UnityEngine;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FactoryIO.Scripting {
public class Updater : MonoBehaviour {

    public delegate void UpdateDownloadedHandler();
    /// <summary>
    /// Raised only while UpdateReadyToInstall is true, so subscribers can call InstallUpdate
    /// straight away.
    /// </summary>
    public event UpdateDownloadedHandler UpdateDownloaded;
    private void OnUpdateDownloaded() {
        if (UpdateDownloaded != null && UpdateReadyToInstall) {
            UpdateDownloaded();
        }
    }

    public delegate void UpdateDownloadProgressChangedHandler(int progress);
    public event UpdateDownloadProgressChangedHandler UpdateDownloadProgressChanged;
    private void OnUpdateDownloadProgressChanged(int progress) {
        if (UpdateDownloadProgressChanged != null) {
            UpdateDownloadProgressChanged(progress);
        }
    }

    public int DownloadProgress { get; private set; }
    public bool IsDownloading { get; private set; }
    public bool UpdateReadyToInstall { get; private set; }

    WebClient webClient;
    string installerTmpPath;
    /// <summary>
    /// The WebClient handlers set these flags instead of raising the events themselves, so
    /// subscribers are called from Update.
    /// </summary>
    bool fireUpdateDownloaded = false;
    bool fireUpdateDownloadProgressChanged = false;
    App app;

    void Start() {
        app = GetComponent<App>();
    }

    /// <summary>
    /// Each flag is cleared once per frame, so several progress reports between frames produce one
    /// event carrying only the latest percentage.
    /// </summary>
    public void Update() {
        if (fireUpdateDownloaded) {
            OnUpdateDownloaded();
            fireUpdateDownloaded = false;
        }

        if (fireUpdateDownloadProgressChanged) {
            OnUpdateDownloadProgressChanged(DownloadProgress);
            fireUpdateDownloadProgressChanged = false;            
        }
    }

    public void OnDisable() {
        webClient_Clear();
    }

    public void DownloadUpdate(Uri installerUri) {
        // When offline, no download starts and nothing is created or deleted on disk.
        if (!app.Online) {
            IsDownloading = false;
            return;
        }

        // The previous client is torn down first, so its late callbacks cannot overwrite the state
        // of the new download.
        webClient_Clear();

        webClient = new WebClient();
        webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
        webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;

        webClient.Proxy = NetworkUtils2.GetWebProxyForUrl(installerUri.AbsoluteUri);
        webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;

        string tempPath = Path.GetTempPath();
        string installerTmpDirPath = Path.Combine(tempPath, "quatano");
        Directory.CreateDirectory(installerTmpDirPath);
        // For example, a URI ending in /files/Setup.exe gives <temp>/quatano/Setup.exe, keeping
        // only the last path segment.
        installerTmpPath = Path.Combine(installerTmpDirPath, Path.GetFileName(installerUri.LocalPath));

        // Any file left by an earlier download is removed before the new one is written.
        if (File.Exists(installerTmpPath)) {
            File.Delete(installerTmpPath);
        }

        try {
            // This callback is process-wide and accepts a server certificate only when there are
            // no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate (
                System.Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors
                ) {
                return errors == SslPolicyErrors.None;
            };
            webClient.DownloadFileAsync(installerUri, installerTmpPath);
        } catch (Exception e) {
            UnityEngine.Debug.LogWarning("Update download failed to start:" + e.Message);
        }

        IsDownloading = true;
    }

    /// <summary>
    /// Stops the transfer and detaches its handlers, so no completion event follows.
    /// </summary>
    public void CancelDownload() {
        webClient_Clear();
        IsDownloading = false;
    }

    public void InstallUpdate() {
        if (!UpdateReadyToInstall) {
            return;
        }

        ProcessStartInfo processInfo = new ProcessStartInfo();
        processInfo.FileName = installerTmpPath;
        processInfo.WorkingDirectory = Path.GetDirectoryName(installerTmpPath);
        // Shell execution lets the operating system open the installer file by its type.
        processInfo.UseShellExecute = true;
        Process process = Process.Start(processInfo);

        // The app is quit even when the process fails to start; the failure is only logged.
        if (process == null || process.HasExited) {
            UnityEngine.Debug.LogWarning("Couldn't start the update process.");
        }

        var appProxy = new AppProxy(GameObject.FindWithTag("Scripting").GetComponent<App>());
        appProxy.force_quit();
    }

    void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
        // ProgressPercentage runs from 0 to 100.
        DownloadProgress = e.ProgressPercentage;
        fireUpdateDownloadProgressChanged = true;
    }

    void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
        // A cancelled or failed download leaves UpdateReadyToInstall untouched and raises no
        // event.
        if (e.Cancelled || e.Error != null) {
            IsDownloading = false;
            return;
        }

        UpdateReadyToInstall = true;
        IsDownloading = false;
        fireUpdateDownloaded = true;
    }

    /// <summary>
    /// The null check lets this run repeatedly, for example from both CancelDownload and OnDisable.
    /// </summary>
    void webClient_Clear() {
        if (webClient != null) {
          webClient.CancelAsync();
          webClient.DownloadProgressChanged -= webClient_DownloadProgressChanged;
          webClient.DownloadFileCompleted -= webClient_DownloadFileCompleted;
          webClient.Dispose();
          webClient = null;
        }
    }
}

} // namespace FactoryIO.Scripting
