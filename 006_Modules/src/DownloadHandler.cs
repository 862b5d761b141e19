/*
 * Takes over a WebView2 download and mirrors it into the application's own download record. The
 * constructor first asks the downloads service whether the download is allowed and cancels it if
 * not. Otherwise it redirects the file to the record's temporary path and subscribes to progress
 * and state changes. Progress and final state flow to the record. Finished fires once the
 * operation is interrupted or completed. Cancelling the record cancels the WebView2 operation on
 * the UI thread and then deletes partial data.
 */
using System;
using System.IO;
using Microsoft.Web.WebView2.Core;
using GarmeVan.Modules.Contracts.Downloads;

internal sealed class DownloadHandler
{
    private readonly CoreWebView2DownloadOperation downloadOperation;

    private readonly IDownload download;

    private readonly BrowserForm browserForm;

    /// <summary>
    /// Backing delegate for Finished. Add and remove swap it with a compare-exchange loop, so
    /// concurrent subscribers are not lost without taking a lock.
    /// </summary>
    private DownloadFinishedHandler finishedHandler;

    public event DownloadFinishedHandler Finished
    {
        add
        {
            var current = finishedHandler;
            DownloadFinishedHandler expected;
            do
            {
                expected = current;
                DownloadFinishedHandler updated = expected + value;
                current = System.Threading.Interlocked.CompareExchange(ref finishedHandler, updated, expected);
            } while ((object)current != expected);
        }
        remove
        {
            var current = finishedHandler;
            DownloadFinishedHandler expected;
            do
            {
                expected = current;
                DownloadFinishedHandler updated = expected - value;
                current = System.Threading.Interlocked.CompareExchange(ref finishedHandler, updated, expected);
            } while ((object)current != expected);
        }
    }

    public IDownload GarmeVanDownload => download;

    public DownloadHandler(CoreWebView2DownloadStartingEventArgs args, IDownloads downloads, BrowserForm browserForm)
    {
        downloadOperation = args.DownloadOperation;
        this.browserForm = browserForm;
        // Marking the event handled takes the download out of the browser's default handling.
        args.Handled = true;
        // An unknown total size is reported as 2147483647 bytes, so the check and the record see a
        // size instead of null.
        ulong valueOrDefault = args.DownloadOperation.TotalBytesToReceive ?? 2147483647;
        if (!downloads.CheckCanDownload(args.DownloadOperation.Uri, (long)valueOrDefault))
        {
            // On refusal, download stays null and no handlers are attached, so none of the
            // callbacks below can run.
            args.Cancel = true;
            return;
        }

        string fileName = Path.GetFileName(args.DownloadOperation.ResultFilePath);
        download = downloads.CreateDownload(args.DownloadOperation.Uri, fileName, (long)valueOrDefault);
        download.Cancelled += OnDownloadCancelled;
        // Redirecting ResultFilePath sends the bytes to the record's temporary location, not the
        // browser's chosen path; the original path only supplies the file name.
        args.ResultFilePath = download.TemporaryDownloadTargetPath;
        args.DownloadOperation.BytesReceivedChanged += OnBytesReceivedChanged;
        args.DownloadOperation.StateChanged += OnStateChanged;
    }

    private void OnBytesReceivedChanged(object sender, object e)
    {
        download.ReportProgress(downloadOperation.BytesReceived);
    }

    private void OnStateChanged(object sender, object e)
    {
        // InProgress changes are ignored. Interrupted reports an interruption. Every other state
        // falls through to completion. Finished is raised in both terminal cases.
        switch (downloadOperation.State)
        {
            case CoreWebView2DownloadState.InProgress:
                return;
            case CoreWebView2DownloadState.Interrupted:
                download.ReportInterrupted();
                finishedHandler?.Invoke(this);
                return;
        }

        download.ReportCompleted();
        finishedHandler?.Invoke(this);
    }

    private void OnDownloadCancelled(IDownload sender)
    {
        // Cancelling goes through the form's UI invoker; any failure there, such as a form that is
        // gone, is swallowed so fragment cleanup still runs.
        try
        {
            browserForm.InvokeOnUi(CancelOperation);
        }
        catch
        {
            //ignored
        }

        download.DeleteFragmentsAsync(false);
    }

    private void CancelOperation()
    {
        try
        {
            downloadOperation.Cancel();
        }
        catch
        {
            //ignored
        }
    }
}
