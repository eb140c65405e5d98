using System.Runtime.InteropServices;

namespace _netApplet_Runtime_Library
{
    /// <summary>
    /// IExtsEvent 事件 (OnDownloadStart, OnDownloadEnd) 的委托
    /// </summary>
    [ComVisible(false)]
    public delegate void ExtsEventHandler();
}
