using System.Runtime.InteropServices;

namespace WebView
{
    /// <summary>
    /// OLE's IOleObject; only its first slot, SetClientSite, is called.
    /// </summary>
    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        [PreserveSig]
        int SetClientSite(IOleClientSite pClientSite);
    }

    /// <summary>
    /// OLE's IOleClientSite, which IEInteropClientSite implements for the web browser control.
    /// </summary>
    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        [PreserveSig]
        int SaveObject();
        [PreserveSig]
        int GetMoniker(uint dwAssign, uint dwWhichMoniker, out object ppmk);
        [PreserveSig]
        int GetContainer(out object ppContainer);
        [PreserveSig]
        int ShowObject();
        [PreserveSig]
        int OnShowWindow(int fShow);
        [PreserveSig]
        int RequestNewObjectLayout();
    }
}
