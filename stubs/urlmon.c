/* Stand-in for Windows' urlmon.dll, built as bin/liburlmon.so: only the function that WebView's
   WebViewer calls. There is no browser feature to switch here, so it reports success (S_OK). */
int CoInternetSetFeatureEnabled(int FeatureEntry, unsigned int dwFlags, int fEnable)
{
    return 0;
}
