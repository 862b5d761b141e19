internal delegate void DownloadFinishedHandler(DownloadHandler handler);
